/*
 * Branch lookup result; Success tells a found branch from a miss instead of returning null.
 */
namespace EvviRel.BranchAuthority.Abstractions;

public class FindAuthorityBranchResultDto
{
    public bool Success { get; set; }
    public Guid AuthorityBranchId { get; set; }
    public string? Name { get; set; }
    public string? NormalizedName { get; set; }
    public bool IsActive { get; set; }
}
