/*
 * Flag bound by the module from the BranchAuthority section; true unless configured otherwise.
 */
namespace EvviRel.BranchAuthority.AspNetCore;

public class EvviRelBranchAuthorityOptions
{
    public bool ValidateMembership { get; set; } = true;
}
