/*
 * Shape of a configured branch and its members, each with roles and a default flag.
 */
namespace EvviRel.BranchAuthority.Abstractions;

public class BranchAuthorityConfiguration
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    /// <summary>
    /// When unset it is Name upper-cased, so South gives SOUTH.
    /// </summary>
    public string NormalizedName { get => field ?? Name.ToUpperInvariant(); set; }
    public bool IsActive { get; set; }
    public List<BranchAuthorityUser> Users { get; set; } = [];
}

public class BranchAuthorityUser
{
    public Guid UserId { get; set; }
    public string UserName { get; set; } = "";
    public string[] Roles { get; set; } = [];
    public bool IsDefault { get; set; }
}
