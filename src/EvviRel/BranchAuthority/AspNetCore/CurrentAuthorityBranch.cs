/*
 * Takes the current branch id from a per-user cookie named from the configured key and the
 * signed-in user's id.
 */
using EvviRel.BranchAuthority.Abstractions;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Users;

namespace EvviRel.BranchAuthority.AspNetCore;

public class CurrentAuthorityBranch(IHttpContextAccessor httpContextAccessor, ICurrentUser currentUser, IOptions<EvviRelAspNetCoreAuthorityBranchOptions> options)
    : ICurrentAuthorityBranch, ITransientDependency
{
    /// <summary>
    /// No request, no cookie or a value that is not a Guid gives null.
    /// </summary>
    public Guid? Id => Guid.TryParse(httpContextAccessor.HttpContext?.Request.Cookies[
        EvviRelAuthorityBranchCookieHelper.GetCookieName(currentUser.Id, options.Value.BranchAuthorityKey)], out var id) ? id : null;

    public bool IsAvailable => Id.HasValue;
}
