/*
 * Branch selected for the current request; Id is null when none is.
 */
namespace EvviRel.BranchAuthority.Abstractions;

public interface ICurrentAuthorityBranch
{
    Guid? Id { get; }
    bool IsAvailable { get; }
}
