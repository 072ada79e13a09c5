/*
 * Prefix for the per-user cookie that holds the selected branch.
 */
namespace EvviRel.BranchAuthority.AspNetCore;

public class EvviRelAspNetCoreAuthorityBranchOptions
{
    public string BranchAuthorityKey { get; set; } = "__authority_branch";
}
