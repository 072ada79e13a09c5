/*
 * Exposes the branch-authority application service over HTTP under api/evvirel/branch-authority.
 * It implements the same interface, so each action forwards its arguments unchanged to the
 * injected IEvviRelBranchAuthorityAppService and returns that task. Access rules live in the
 * service; the controller adds only [Authorize] on the two permission-user actions.
 */
using EvviRel.BranchAuthority.Abstractions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.AspNetCore.Mvc;

namespace Pages.EvviRel.BranchAuthority
{
    /// <summary>
    /// Groups these endpoints as the ABP remote service and MVC area named evvirel.
    /// </summary>
    [Area("evvirel")]
    [RemoteService(Name = "evvirel")]
    [Route("api/evvirel/branch-authority")]
    public class EvviRelBranchAuthorityController : AbpControllerBase, IEvviRelBranchAuthorityAppService
    {
        /// <summary>
        /// The injected implementation that every action delegates to; the controller holds no
        /// other state.
        /// </summary>
        private readonly IEvviRelBranchAuthorityAppService _evviRelBranchAuthorityAppService;

        public EvviRelBranchAuthorityController(IEvviRelBranchAuthorityAppService evviRelBranchAuthorityAppService)
        {
            _evviRelBranchAuthorityAppService = evviRelBranchAuthorityAppService;
        }

        [HttpGet]
        [Route("authority-branch/by-name/{name}")]
        public Task<FindAuthorityBranchResultDto> FindAuthorityBranchByNameAsync(string name)
        {
            return _evviRelBranchAuthorityAppService.FindAuthorityBranchByNameAsync(name);
        }

        [HttpGet]
        [Route("authority-branch/by-id/{id}")]
        public Task<FindAuthorityBranchResultDto> FindAuthorityBranchByIdAsync(Guid id)
        {
            return _evviRelBranchAuthorityAppService.FindAuthorityBranchByIdAsync(id);
        }

        /// <summary>
        /// An AbpAuthorizationException thrown by the service's user check surfaces from this route
        /// and from the other routes that take a userId.
        /// </summary>
        [HttpGet]
        [Route("authority-branch/default/{userId}")]
        public Task<FindAuthorityBranchResultDto> FindDefaultUserBranchAsync(Guid userId)
        {
            return _evviRelBranchAuthorityAppService.FindDefaultUserBranchAsync(userId);
        }

        [HttpGet]
        [Route("authority-branch/user-roles/{userId}/{branchId}")]
        public Task<string[]> GetUserBranchRolesAsync(Guid userId, Guid branchId)
        {
            return _evviRelBranchAuthorityAppService.GetUserBranchRolesAsync(userId, branchId);
        }

        [HttpGet]
        [Route("authority-branch/user-branch-configurations/{userId}")]
        public virtual Task<Dictionary<Guid, string>> GetUserAuthorityBranchConfigurationsAsync(Guid userId)
        {
            return _evviRelBranchAuthorityAppService.GetUserAuthorityBranchConfigurationsAsync(userId);
        }

        /// <summary>
        /// includeDetails is not in the route template, so it binds from the query string and is
        /// false when absent.
        /// </summary>
        [HttpGet]
        [Route("authority-branch/list")]
        public Task<IReadOnlyList<BranchAuthorityConfiguration>> GetListAsync(bool includeDetails = false)
        {
            return _evviRelBranchAuthorityAppService.GetListAsync(includeDetails);
        }

        /// <summary>
        /// branchId comes from the path, while permissionName, filter and maxResultCount bind from
        /// the query string.
        /// </summary>
        [Authorize]
        [HttpGet]
        [Route("authority-branch/permission-users/{branchId}")]
        public Task<List<AuthorityBranchPermissionUserDto>> GetPermissionUsersAsync(Guid branchId, string permissionName, string filter, int maxResultCount)
        {
            return _evviRelBranchAuthorityAppService.GetPermissionUsersAsync(branchId, permissionName, filter, maxResultCount);
        }

        /// <summary>
        /// The user id array binds from the JSON request body, while branchId comes from the path
        /// and permissionName from the query string.
        /// </summary>
        [Authorize]
        [HttpPost]
        [Route("authority-branch/permission-users/{branchId}/filter")]
        public Task<List<Guid>> FilterPermissionUsersAsync(Guid branchId, string permissionName, [FromBody] Guid[] userIds)
        {
            return _evviRelBranchAuthorityAppService.FilterPermissionUsersAsync(branchId, permissionName, userIds);
        }
    }
}
