/*
 * Service-level counterpart of the store's queries: the same list, role, membership and
 * permission-user calls, while the three branch lookups return a result object whose Success flag
 * marks a miss instead of a null.
 */
namespace EvviRel.BranchAuthority.Abstractions;

public interface IEvviRelBranchAuthorityAppService
{
    Task<FindAuthorityBranchResultDto> FindAuthorityBranchByNameAsync(string name);
    Task<FindAuthorityBranchResultDto> FindAuthorityBranchByIdAsync(Guid id);
    Task<FindAuthorityBranchResultDto> FindDefaultUserBranchAsync(Guid userId);
    Task<string[]> GetUserBranchRolesAsync(Guid userId, Guid branchId);
    Task<IReadOnlyList<BranchAuthorityConfiguration>> GetListAsync(bool includeDetails = false);
    Task<Dictionary<Guid, string>> GetUserAuthorityBranchConfigurationsAsync(Guid userId);
    Task<List<AuthorityBranchPermissionUserDto>> GetPermissionUsersAsync(Guid branchId, string permissionName, string filter, int maxResultCount);
    Task<List<Guid>> FilterPermissionUsersAsync(Guid branchId, string permissionName, Guid[] userIds);
}
