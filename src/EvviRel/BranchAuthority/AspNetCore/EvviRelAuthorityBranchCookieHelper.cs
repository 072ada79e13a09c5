/*
 * Writes or clears the branch cookie that CurrentAuthorityBranch reads back.
 */
using Microsoft.AspNetCore.Http;

namespace EvviRel.BranchAuthority.AspNetCore;

public static class EvviRelAuthorityBranchCookieHelper
{
    public static void SetAuthorityBranch(HttpContext context, Guid? userId, Guid? authorityBranchId, string key)
    {
        // Null clears the choice.
        if (authorityBranchId == null) context.Response.Cookies.Delete(GetCookieName(userId, key));
        else context.Response.Cookies.Append(GetCookieName(userId, key), authorityBranchId.Value.ToString());
    }

    /// <summary>
    /// With key __authority_branch and no user the name is __authority_branch followed by a bare
    /// dot.
    /// </summary>
    public static string GetCookieName(Guid? userId, string key) => $"{key}.{userId}";
}
