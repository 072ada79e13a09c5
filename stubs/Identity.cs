// Stand-in for the unserved Volo.Abp user, tenant, client, permission and caching packages.
using System.Security.Claims;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Distributed;
using Volo.Abp.Authorization.Permissions;
using Volo.Abp.Clients;
using Volo.Abp.DependencyInjection;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Users;

namespace Volo.Abp.Users
{
    public interface ICurrentUser
    {
        Guid? Id { get; }
        string? UserName { get; }
        bool IsAuthenticated { get; }
    }
}

namespace Volo.Abp.MultiTenancy
{
    public interface ICurrentTenant
    {
        Guid? Id { get; }
    }
}

namespace Volo.Abp.Clients
{
    public interface ICurrentClient
    {
        string? Id { get; }
    }
}

namespace Volo.Abp.Authorization.Permissions
{
    public interface IPermissionChecker
    {
        Task<bool> IsGrantedAsync(string name);
    }
}

namespace Volo.Abp.Authorization
{
    public class AbpAuthorizationException : Exception;
}

namespace Volo.Abp.Security.Claims
{
    [ExposeServices(typeof(ICurrentUser), typeof(ICurrentTenant), typeof(ICurrentClient), typeof(IPermissionChecker))]
    public class CurrentPrincipal(IHttpContextAccessor httpContextAccessor) : ICurrentUser, ICurrentTenant, ICurrentClient, IPermissionChecker, ITransientDependency
    {
        public Guid? Id => FindGuid(ClaimTypes.NameIdentifier);
        public string? UserName => Find(ClaimTypes.Name);
        public bool IsAuthenticated => Id.HasValue;
        Guid? ICurrentTenant.Id => FindGuid("tenantid");
        string? ICurrentClient.Id => Find("client_id");

        /// <summary>
        /// Grants only what a permission claim of that name lists, unlike ABP, whose checker
        /// resolves grants through its permission value providers.
        /// </summary>
        public Task<bool> IsGrantedAsync(string name) => Task.FromResult(httpContextAccessor.HttpContext?.User.HasClaim("permission", name) == true);

        protected string? Find(string claimType) => httpContextAccessor.HttpContext?.User.FindFirst(claimType)?.Value;

        protected Guid? FindGuid(string claimType) => Guid.TryParse(Find(claimType), out var id) ? id : null;
    }

    public class AbpDynamicClaimCacheItem
    {
        public static string CalculateCacheKey(Guid userId, Guid? tenantId) => $"dynamic-claims:{tenantId}:{userId}";
    }
}

namespace Volo.Abp.Caching
{
    public interface IDistributedCache<TCacheItem> where TCacheItem : class
    {
        Task SetAsync(string key, TCacheItem value);
        Task RemoveAsync(string key);
    }

    public class DistributedCache<TCacheItem>(IDistributedCache cache) : IDistributedCache<TCacheItem> where TCacheItem : class
    {
        /// <summary>
        /// Stores under the key as given, unlike ABP's cache, which first normalizes it with the
        /// cache name.
        /// </summary>
        public Task SetAsync(string key, TCacheItem value) => cache.SetStringAsync(key, JsonSerializer.Serialize(value));

        public Task RemoveAsync(string key) => cache.RemoveAsync(key);
    }
}
