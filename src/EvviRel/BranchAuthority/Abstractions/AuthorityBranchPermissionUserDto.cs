/*
 * Id and name of a user returned by the permission-user queries.
 */
namespace EvviRel.BranchAuthority.Abstractions;

public class AuthorityBranchPermissionUserDto
{
    public Guid UserId { get; set; }
    public string UserName { get; set; } = "";
}
