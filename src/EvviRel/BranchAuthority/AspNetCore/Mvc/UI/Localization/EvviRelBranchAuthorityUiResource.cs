/*
 * Marker type naming the "EvviRelBranchAuthorityUi" localization resource.
 */
using Volo.Abp.Localization;

namespace EvviRel.BranchAuthority.AspNetCore.Mvc.UI.Localization;

[LocalizationResourceName("EvviRelBranchAuthorityUi")]
public class EvviRelBranchAuthorityUiResource
{
}
