/*
 * Answers each branch query straight from the BranchAuthority configuration section. Every call
 * binds the Branches list anew, so no caller changes another's objects. A second section,
 * RolePermissions, maps role names to permission names, and the permission-user queries use it to
 * pick a branch's members.
 */
using EvviRel.BranchAuthority.Abstractions;
using Microsoft.Extensions.Configuration;
using Volo.Abp.DependencyInjection;

namespace EvviRel.BranchAuthority.AspNetCore;

// Reads the branches, their members and role permissions from configuration.
public class ConfigurationBranchAuthorityStore(IConfiguration configuration) : IBranchAuthorityStore, ITransientDependency
{
    /// <summary>
    /// A missing section gives an empty list.
    /// </summary>
    protected List<BranchAuthorityConfiguration> Branches =>
        configuration.GetSection("BranchAuthority:Branches").Get<List<BranchAuthorityConfiguration>>() ?? [];

    public Task<BranchAuthorityConfiguration?> FindAsync(Guid id) => Task.FromResult(Branches.Find(b => b.Id == id));

    public Task<BranchAuthorityConfiguration?> FindAsync(string name) => Task.FromResult(Branches.Find(b => b.NormalizedName == name.ToUpperInvariant()));

    public Task<IReadOnlyList<BranchAuthorityConfiguration>> GetListAsync(bool includeDetails = false)
    {
        var branches = Branches;
        // Clearing members touches only this call's freshly bound copy, so later calls still see
        // them.
        if (!includeDetails) branches.ForEach(b => b.Users = []);
        return Task.FromResult<IReadOnlyList<BranchAuthorityConfiguration>>(branches);
    }

    public Task<BranchAuthorityConfiguration?> FindDefaultUserBranchAsync(Guid userId) =>
        Task.FromResult(Branches.Find(b => b.Users.Any(u => u.UserId == userId && u.IsDefault)));

    public Task<string[]> GetUserBranchRolesAsync(Guid userId, Guid branchId) =>
        Task.FromResult(GetUsers(branchId).Find(u => u.UserId == userId)?.Roles ?? []);

    public Task<Dictionary<Guid, string>> GetUserAuthorityBranchConfigurationsAsync(Guid userId) =>
        Task.FromResult(Branches.Where(b => b.Users.Any(u => u.UserId == userId)).ToDictionary(b => b.Id, b => b.Name));

    public Task<List<AuthorityBranchPermissionUserDto>> GetPermissionUsersAsync(Guid branchId, string permissionName, string filter, int maxResultCount) =>
        Task.FromResult(GetPermissionUsers(branchId, permissionName)
            .Where(u => string.IsNullOrEmpty(filter) || u.UserName.Contains(filter, StringComparison.OrdinalIgnoreCase))
            .Take(maxResultCount)
            .Select(u => new AuthorityBranchPermissionUserDto { UserId = u.UserId, UserName = u.UserName })
            .ToList());

    public Task<List<Guid>> FilterPermissionUsersAsync(Guid branchId, string permissionName, Guid[] userIds) =>
        Task.FromResult(userIds.Intersect(GetPermissionUsers(branchId, permissionName).Select(u => u.UserId)).ToList());

    protected List<BranchAuthorityUser> GetUsers(Guid branchId) => Branches.Find(b => b.Id == branchId)?.Users ?? [];

    protected IEnumerable<BranchAuthorityUser> GetPermissionUsers(Guid branchId, string permissionName)
    {
        var rolePermissions = configuration.GetSection("BranchAuthority:RolePermissions").Get<Dictionary<string, string[]>>() ?? [];
        // A role missing from the map grants nothing; permission names must match exactly,
        // including case.
        return GetUsers(branchId).Where(u => u.Roles.Any(r => rolePermissions.GetValueOrDefault(r, []).Contains(permissionName)));
    }
}
