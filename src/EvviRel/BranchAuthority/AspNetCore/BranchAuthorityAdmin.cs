/*
 * Treats the user name admin, in any letter case, as administrator; null is not.
 */
namespace EvviRel.BranchAuthority.AspNetCore;

public static class BranchAuthorityAdmin
{
    public static bool IsAdmin(string? userName) => string.Equals(userName, "admin", StringComparison.OrdinalIgnoreCase);
}
