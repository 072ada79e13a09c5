/*
 * Renders the toolbar entry showing the selected branch's name, or the localized NotSelected text.
 */
using EvviRel.BranchAuthority.Abstractions;
using EvviRel.BranchAuthority.AspNetCore.Mvc.UI.Localization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;

namespace EvviRel.BranchAuthority.AspNetCore.Mvc.UI.Toolbar;

public class AuthorityBranchViewComponent(ICurrentAuthorityBranch currentAuthorityBranch, IBranchAuthorityStore branchAuthorityStore,
    IStringLocalizer<EvviRelBranchAuthorityUiResource> localizer) : ViewComponent
{
    public async Task<IViewComponentResult> InvokeAsync()
    {
        // An id the store cannot find also falls back to the NotSelected text.
        var branch = currentAuthorityBranch.IsAvailable ? await branchAuthorityStore.FindAsync(currentAuthorityBranch.Id!.Value) : null;
        return View("Default", branch?.Name ?? localizer["NotSelected"].Value);
    }
}
