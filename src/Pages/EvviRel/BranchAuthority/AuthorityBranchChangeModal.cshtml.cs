/*
 * Page model behind a modal that lets a signed-in user switch the branch whose authority applies
 * to them. The GET handler preselects the current branch and lists the branches from the user's
 * configurations, disabling entries for inactive branches. The POST handler validates the posted
 * BranchId and writes the choice, or null for Guid.Empty, to a cookie. It then removes the user's
 * dynamic-claim cache entry and stores the new choice in the per-user current-branch cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvviRel.BranchAuthority.Abstractions;
using EvviRel.BranchAuthority.AspNetCore;
using EvviRel.BranchAuthority.AspNetCore.Mvc.UI.Localization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Volo.Abp;
using Volo.Abp.AspNetCore.Mvc.UI.RazorPages;
using Volo.Abp.Caching;
using Volo.Abp.Security.Claims;
using Volo.Abp.Users;

namespace Pages.EvviRel.BranchAuthority;

[Authorize]
public class AuthorityBranchChangeModal : AbpPageModel
{
    [BindProperty] public Guid BranchId { get; set; }

    public List<SelectListItem> BranchSelectList { get; set; } = new();

    /// <summary>
    /// Defaults to Guid.Empty and is set only in OnGetAsync; it is not bound, so it carries nothing
    /// into OnPostAsync.
    /// </summary>
    private Guid CurrentAuthorityBranchId { get; set; }

    protected IBranchAuthorityStore BranchAuthorityStore { get; }
    protected ICurrentAuthorityBranch CurrentAuthorityBranch { get; }
    protected EvviRelAspNetCoreAuthorityBranchOptions Options { get; }
    protected virtual ICurrentUser CurrentUser { get; }

    protected EvviRelBranchAuthorityOptions BranchAuthorityOptions { get; }

    public AuthorityBranchChangeModal(IBranchAuthorityStore branchAuthorityStore,
        IOptions<EvviRelAspNetCoreAuthorityBranchOptions> options,
        ICurrentAuthorityBranch currentAuthorityBranch,
        ICurrentUser currentUser,
        IOptions<EvviRelBranchAuthorityOptions> branchAuthorityOptions
    )
    {
        BranchAuthorityStore = branchAuthorityStore;
        CurrentAuthorityBranch = currentAuthorityBranch;
        Options = options.Value;
        LocalizationResourceType = typeof(EvviRelBranchAuthorityUiResource);
        CurrentUser = currentUser;
        BranchAuthorityOptions = branchAuthorityOptions.Value;
    }

    public virtual async Task OnGetAsync()
    {
        if (CurrentAuthorityBranch.IsAvailable)
        {
            // Looking the id up in the store turns an id with no stored branch into Guid.Empty, so
            // no list entry is preselected.
            var branch = await BranchAuthorityStore.FindAsync(CurrentAuthorityBranch.Id!.Value);
            CurrentAuthorityBranchId = branch?.Id ?? Guid.Empty;
        }

        BranchId = CurrentAuthorityBranchId;

        var branchList = await BranchAuthorityStore.GetListAsync(false);

        // Only inactive branches get disabled; a configured branch that does not appear in this
        // list stays enabled.
        var inactiveBranches = branchList.Where(b => !b.IsActive).Select(b => b.Id).ToList();

        // An anonymous user is queried as Guid.Empty; each entry's Key is a branch id and its
        // Value is the text shown in the list.
        var userAuthorityBranchConfigurations = await BranchAuthorityStore.GetUserAuthorityBranchConfigurationsAsync(CurrentUser?.Id ?? Guid.Empty);
        BranchSelectList = userAuthorityBranchConfigurations.Select(branch => new SelectListItem(branch.Value, branch.Key.ToString())
        {
            Selected = branch.Key == CurrentAuthorityBranchId,
            Disabled = inactiveBranches.Contains(branch.Key),
        }).ToList();
    }

    public virtual async Task OnPostAsync()
    {
        Guid? authorityBranchId = null;
        // Guid.Empty means no branch: all checks are skipped and null is written, clearing the
        // selection.
        if (BranchId != Guid.Empty)
        {
            var branch = await BranchAuthorityStore.FindAsync(BranchId);
            if (branch is null)
            {
                throw new UserFriendlyException(L["GivenTenantIsNotExist", BranchId]);
            }

            if (!branch.IsActive)
            {
                throw new UserFriendlyException(L["GivenTenantIsNotAvailable", BranchId]);
            }

            // Membership is enforced only when the option is on and the user name is not an admin;
            // for example, a user configured for branches A and B who posts C gets error 010003.
            if (BranchAuthorityOptions.ValidateMembership && !BranchAuthorityAdmin.IsAdmin(CurrentUser.UserName))
            {
                var userAuthorityBranchConfigurations = await BranchAuthorityStore.GetUserAuthorityBranchConfigurationsAsync(CurrentUser.Id!.Value);
                if (!userAuthorityBranchConfigurations.ContainsKey(branch.Id))
                {
                    throw new UserFriendlyException(L["EvviRel.BranchAuthority:010003"]);
                }
            }

            authorityBranchId = branch.Id;
        }

        // The cookie is written first, and then the two cache entries are updated. Both cache keys
        // combine the user id with the current tenant id.
        EvviRelAuthorityBranchCookieHelper.SetAuthorityBranch(HttpContext, CurrentUser.Id, authorityBranchId, Options.BranchAuthorityKey);
        var dynamicClaimCache = HttpContext.RequestServices.GetRequiredService<IDistributedCache<AbpDynamicClaimCacheItem>>();
        // Removing the cached dynamic claims makes them get rebuilt on a later request, instead of
        // serving the old branch from cache.
        await dynamicClaimCache.RemoveAsync(AbpDynamicClaimCacheItem.CalculateCacheKey(CurrentUser.Id!.Value, CurrentTenant?.Id));
        var userCurrentAuthorityBranchCache = HttpContext.RequestServices.GetRequiredService<IDistributedCache<EvviRelUserCurrentAuthorityBranchCacheItem>>();
        // The per-user entry is overwritten rather than removed, so it holds the new branch id, or
        // null, at once.
        await userCurrentAuthorityBranchCache.SetAsync(EvviRelUserCurrentAuthorityBranchCacheItem.CalculateCacheKey(CurrentUser.Id!.Value, CurrentTenant?.Id),
            new EvviRelUserCurrentAuthorityBranchCacheItem(CurrentUser.Id!.Value, CurrentTenant?.Id, authorityBranchId));

        await Task.Delay(500);
    }
}
