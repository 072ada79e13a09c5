/*
 * Puts the branch view component on the main toolbar only.
 */
using Volo.Abp.AspNetCore.Mvc.UI.Theme.Shared.Toolbars;

namespace EvviRel.BranchAuthority.AspNetCore.Mvc.UI.Toolbar;

public class EvviRelBranchAuthorityToolbarContributor : IToolbarContributor
{
    public Task ConfigureToolbarAsync(Volo.Abp.AspNetCore.Mvc.UI.Theme.Shared.Toolbars.Toolbar toolbar)
    {
        // Contributors are asked for every toolbar, so this name check keeps the item off the
        // others.
        if (toolbar.Name == StandardToolbars.Main)
        {
            toolbar.Items.Add(new ToolbarItem(typeof(AuthorityBranchViewComponent)));
        }

        return Task.CompletedTask;
    }
}
