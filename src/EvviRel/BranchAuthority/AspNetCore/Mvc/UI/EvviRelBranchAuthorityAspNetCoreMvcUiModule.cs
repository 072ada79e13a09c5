/*
 * Registers the branch-authority MVC UI as an ABP module. It makes this assembly's Razor pages and
 * data-annotation localization known to MVC and registers its embedded files. It sets up a UI
 * localization resource that falls back to the core branch-authority texts. It also adds the
 * branch-change script to the global script bundle and adds a toolbar contributor. The
 * data-annotation and MVC builder steps are pre-configuration, so they run before those options
 * are consumed.
 */
using EvviRel.BranchAuthority.AspNetCore;
using EvviRel.BranchAuthority.AspNetCore.Localization;
using EvviRel.BranchAuthority.AspNetCore.Mvc.UI.Localization;
using EvviRel.BranchAuthority.AspNetCore.Mvc.UI.Toolbar;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Volo.Abp.AspNetCore.Mvc.Localization;
using Volo.Abp.AspNetCore.Mvc.UI.Bundling;
using Volo.Abp.AspNetCore.Mvc.UI.Theme.Shared;
using Volo.Abp.AspNetCore.Mvc.UI.Theme.Shared.Bundling;
using Volo.Abp.AspNetCore.Mvc.UI.Theme.Shared.Toolbars;
using Volo.Abp.Localization;
using Volo.Abp.Modularity;
using Volo.Abp.VirtualFileSystem;

namespace EvviRel.BranchAuthority.AspNetCore.Mvc.UI;

/// <summary>
/// Depending on the shared theme module makes ABP load it first, so the standard bundles and
/// toolbar options it provides exist before ConfigureServices adds to them.
/// </summary>
[DependsOn(
    typeof(AbpAspNetCoreMvcUiThemeSharedModule),
    typeof(EvviRelAspNetCoreBranchAuthorityModule)
)]
public class EvviRelBranchAuthorityAspNetCoreMvcUiModule : AbpModule
{
    public override void PreConfigureServices(ServiceConfigurationContext context)
    {
        PreConfigure<AbpMvcDataAnnotationsLocalizationOptions>(options =>
        {
            options.AddAssemblyResource(
                typeof(EvviRelBranchAuthorityUiResource),
                typeof(EvviRelBranchAuthorityAspNetCoreMvcUiModule).Assembly
            );
        });

        PreConfigure<IMvcBuilder>(mvcBuilder =>
        {
            // Adding the assembly as an application part lets MVC discover the pages compiled into
            // it, and the IfNotExists form avoids registering the same part twice.
            mvcBuilder.AddApplicationPartIfNotExists(typeof(EvviRelBranchAuthorityAspNetCoreMvcUiModule).Assembly);
        });
    }

    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        Configure<AbpVirtualFileSystemOptions>(options =>
        {
            options.FileSets.AddEmbedded<EvviRelBranchAuthorityAspNetCoreMvcUiModule>();
        });

        Configure<AbpLocalizationOptions>(options =>
        {
            // "en" is the default culture, AddBaseTypes lets missing keys fall back to
            // EvviRelBranchAuthorityResource, and the JSON path is resolved inside the embedded
            // file set registered above.
            options.Resources
                .Add<EvviRelBranchAuthorityUiResource>("en")
                .AddBaseTypes(
                    typeof(EvviRelBranchAuthorityResource)
                )
                .AddVirtualJson("/EvviRel/BranchAuthority/AspNetCore/Mvc/UI/BranchAuthority/Localization");
        });

        Configure<AbpBundlingOptions>(options =>
        {
            // The script joins the global bundle, so it loads on every page using the theme's
            // global scripts, not only where the modal is shown.
            options.ScriptBundles.Get(StandardBundles.Scripts.Global)
                .AddFiles("/Pages/EvviRel/BranchAuthority/AuthorityBranchChange.js");
        });

        Configure<AbpToolbarOptions>(options =>
        {
            options.Contributors.Add(new EvviRelBranchAuthorityToolbarContributor());
        });
    }
}
