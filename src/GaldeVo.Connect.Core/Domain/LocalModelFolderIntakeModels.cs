/*
 * Stage and sidecar write outcomes for folder intake. Blocked is 0 in both, so an unset outcome
 * means blocked.
 */
namespace GaldeVo.Connect.Core.Domain;

#pragma warning disable CS0618

public enum LocalModelFolderIntakeStageOutcome
{
    Blocked = 0,
    Staged = 1,
}

public enum LocalModelFolderSidecarWriteOutcome
{
    Blocked = 0,
    Written = 1,
}
#pragma warning restore CS0618
