/*
 * Source of branches and memberships that the lookups, role queries and permission-user queries
 * read; the lookups give null for a miss.
 */
namespace EvviRel.BranchAuthority.Abstractions;

public interface IBranchAuthorityStore
{
    Task<BranchAuthorityConfiguration?> FindAsync(Guid id);
    Task<BranchAuthorityConfiguration?> FindAsync(string name);
    Task<IReadOnlyList<BranchAuthorityConfiguration>> GetListAsync(bool includeDetails = false);
    Task<BranchAuthorityConfiguration?> FindDefaultUserBranchAsync(Guid userId);
    Task<string[]> GetUserBranchRolesAsync(Guid userId, Guid branchId);
    Task<Dictionary<Guid, string>> GetUserAuthorityBranchConfigurationsAsync(Guid userId);
    Task<List<AuthorityBranchPermissionUserDto>> GetPermissionUsersAsync(Guid branchId, string permissionName, string filter, int maxResultCount);
    /// <summary>
    /// Narrows the given user ids to those holding the permission in the branch.
    /// </summary>
    Task<List<Guid>> FilterPermissionUsersAsync(Guid branchId, string permissionName, Guid[] userIds);
}
