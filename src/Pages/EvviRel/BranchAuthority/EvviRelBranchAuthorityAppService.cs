/*
 * Serves branch-authority lookups by passing each request to an IBranchAuthorityStore. For the
 * single-branch lookups, it turns the store's entity into a FindAuthorityBranchResultDto whose
 * Success flag is false when the store returns null. Methods that take a user id first run
 * CheckCanReadUserAsync. That check lets the call through for the user themself, for an
 * unauthenticated client listed in configuration, or for an authenticated caller holding
 * ReadOtherUsersPermission, and throws otherwise. The allowed client ids are read from
 * configuration on every check, with a built-in default when none are set.
 */
using EvviRel.BranchAuthority.Abstractions;
using EvviRel.BranchAuthority.AspNetCore;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Services;
using Volo.Abp.Authorization;
using Volo.Abp.Authorization.Permissions;
using Volo.Abp.Clients;

namespace Pages.EvviRel.BranchAuthority
{
    public class EvviRelBranchAuthorityAppService : ApplicationService, IEvviRelBranchAuthorityAppService
    {
        /// <summary>
        /// Permission name that CheckCanReadUserAsync checks only for authenticated callers asking
        /// about a user other than themselves.
        /// </summary>
        public const string ReadOtherUsersPermission = "AbpIdentity.Users";
        /// <summary>
        /// Configuration section read as a string array; a missing or empty section makes
        /// GetUserReadClientIds fall back to DefaultUserReadClientIds.
        /// </summary>
        public const string UserReadClientIdsKey = "BranchAuthority:UserReadClientIds";
        public static readonly string[] DefaultUserReadClientIds = ["StatisticalReportsManagement_Swagger"];
        protected IBranchAuthorityStore BranchAuthorityStore { get; }

        public EvviRelBranchAuthorityAppService(IBranchAuthorityStore branchAuthorityStore)
        {
            BranchAuthorityStore = branchAuthorityStore;
        }

        /// <summary>
        /// A name that matches nothing yields Success false with every other field left at its
        /// default, so callers must test Success before using AuthorityBranchId or Name.
        /// </summary>
        public virtual async Task<FindAuthorityBranchResultDto> FindAuthorityBranchByNameAsync(string name)
        {
            var branchAuthority = await BranchAuthorityStore.FindAsync(name);
            if (branchAuthority == null)
            {
                return new FindAuthorityBranchResultDto()
                {
                    Success = false
                };
            }

            return new FindAuthorityBranchResultDto()
            {
                Success = true,
                AuthorityBranchId = branchAuthority.Id,
                Name = branchAuthority.Name,
                NormalizedName = branchAuthority.NormalizedName,
                IsActive = branchAuthority.IsActive,
            };
        }

        public virtual async Task<FindAuthorityBranchResultDto> FindAuthorityBranchByIdAsync(Guid id)
        {
            var branchAuthority = await BranchAuthorityStore.FindAsync(id);
            if (branchAuthority == null)
            {
                return new FindAuthorityBranchResultDto()
                {
                    Success = false
                };
            }

            return new FindAuthorityBranchResultDto()
            {
                Success = true,
                AuthorityBranchId = branchAuthority.Id,
                Name = branchAuthority.Name,
                NormalizedName = branchAuthority.NormalizedName,
                IsActive = branchAuthority.IsActive,
            };
        }

        /// <summary>
        /// The access check runs before the store query, so a refused caller gets
        /// AbpAuthorizationException rather than a result showing whether a default branch exists.
        /// </summary>
        public virtual async Task<FindAuthorityBranchResultDto> FindDefaultUserBranchAsync(Guid userId)
        {
            await CheckCanReadUserAsync(userId);
            var branchAuthority = await BranchAuthorityStore.FindDefaultUserBranchAsync(userId);
            if (branchAuthority == null)
            {
                return new FindAuthorityBranchResultDto()
                {
                    Success = false
                };
            }

            return new FindAuthorityBranchResultDto()
            {
                Success = true,
                AuthorityBranchId = branchAuthority.Id,
                Name = branchAuthority.Name,
                NormalizedName = branchAuthority.NormalizedName,
                IsActive = branchAuthority.IsActive,
            };
        }

        public virtual async Task<string[]> GetUserBranchRolesAsync(Guid userId, Guid branchId)
        {
            await CheckCanReadUserAsync(userId);
            return await BranchAuthorityStore.GetUserBranchRolesAsync(userId, branchId);
        }

        public virtual Task<IReadOnlyList<BranchAuthorityConfiguration>> GetListAsync(bool includeDetails = false)
        {
            return BranchAuthorityStore.GetListAsync(includeDetails);
        }

        public virtual async Task<Dictionary<Guid, string>> GetUserAuthorityBranchConfigurationsAsync(Guid userId)
        {
            await CheckCanReadUserAsync(userId);
            return await BranchAuthorityStore.GetUserAuthorityBranchConfigurationsAsync(userId);
        }

        /// <summary>
        /// This attribute only demands a signed-in caller; unlike the user-id methods, no
        /// CheckCanReadUserAsync call is made here or in the next method.
        /// </summary>
        [Authorize]
        public virtual Task<List<AuthorityBranchPermissionUserDto>> GetPermissionUsersAsync(Guid branchId, string permissionName, string filter, int maxResultCount)
        {
            return BranchAuthorityStore.GetPermissionUsersAsync(branchId, permissionName, filter, maxResultCount);
        }

        [Authorize]
        public virtual Task<List<Guid>> FilterPermissionUsersAsync(Guid branchId, string permissionName, Guid[] userIds)
        {
            return BranchAuthorityStore.FilterPermissionUsersAsync(branchId, permissionName, userIds);
        }

        protected virtual async Task CheckCanReadUserAsync(Guid userId)
        {
            // CurrentUser.Id is nullable: for an anonymous caller it is null and never equals a
            // Guid, so this shortcut applies only to a signed-in user asking about their own id.
            if (CurrentUser.Id == userId)
            {
                return;
            }

            // Client path: with no signed-in user, the calling client's id must appear in the
            // configured list, for example StatisticalReportsManagement_Swagger when nothing is
            // configured.
            if (!CurrentUser.IsAuthenticated &&
                GetUserReadClientIds().Contains(LazyServiceProvider.LazyGetRequiredService<ICurrentClient>().Id))
            {
                return;
            }

            // A signed-in caller asking about someone else needs ReadOtherUsersPermission; an
            // authenticated request never reaches the client-id test above, even when sent through
            // a listed client.
            if (CurrentUser.IsAuthenticated && await LazyServiceProvider.LazyGetRequiredService<IPermissionChecker>().IsGrantedAsync(ReadOtherUsersPermission))
            {
                return;
            }

            // Reached by an anonymous caller from an unlisted client, or by a signed-in caller
            // without the permission.
            throw new AbpAuthorizationException();
        }

        protected virtual string[] GetUserReadClientIds()
        {
            // Read on every call rather than cached.
            var userReadClientIds = LazyServiceProvider.LazyGetRequiredService<IConfiguration>().GetSection(UserReadClientIdsKey).Get<string[]>();
            // An empty array is treated like a missing section, so this method cannot yield an
            // empty allow-list; it returns the default instead.
            if (userReadClientIds != null && userReadClientIds.Length > 0)
            {
                return userReadClientIds;
            }

            return DefaultUserReadClientIds;
        }
    }
}
