/*
 * Registers the module's options and its localization texts.
 */
using EvviRel.BranchAuthority.AspNetCore.Localization;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Localization;
using Volo.Abp.Modularity;

namespace EvviRel.BranchAuthority.AspNetCore;

public class EvviRelAspNetCoreBranchAuthorityModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        // ValidateMembership binds from the same BranchAuthority section the store reads its
        // branches from.
        context.Services.Configure<EvviRelBranchAuthorityOptions>(context.Services.GetConfiguration().GetSection("BranchAuthority"));

        Configure<AbpLocalizationOptions>(options =>
        {
            // English is the default culture; texts come from JSON files under this virtual path.
            options.Resources
                .Add<EvviRelBranchAuthorityResource>("en")
                .AddVirtualJson("/EvviRel/BranchAuthority/AspNetCore/Localization");
        });
    }
}
