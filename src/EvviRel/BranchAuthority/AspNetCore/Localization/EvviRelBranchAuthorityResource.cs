/*
 * Marker type that names the module's localization resource EvviRelBranchAuthority.
 */
using Volo.Abp.Localization;

namespace EvviRel.BranchAuthority.AspNetCore.Localization;

[LocalizationResourceName("EvviRelBranchAuthority")]
public class EvviRelBranchAuthorityResource
{
}
