/*
 * Cache entry of a user's current branch per tenant; with no tenant the key has an empty middle
 * part, as in current-authority-branch:: followed by the user id.
 */
namespace EvviRel.BranchAuthority.AspNetCore;

public class EvviRelUserCurrentAuthorityBranchCacheItem(Guid userId, Guid? tenantId, Guid? authorityBranchId)
{
    public Guid UserId { get; set; } = userId;
    public Guid? TenantId { get; set; } = tenantId;
    public Guid? AuthorityBranchId { get; set; } = authorityBranchId;

    public static string CalculateCacheKey(Guid userId, Guid? tenantId) => $"current-authority-branch:{tenantId}:{userId}";
}
