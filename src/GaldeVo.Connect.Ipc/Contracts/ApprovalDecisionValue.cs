/*
 * Lists the approval decision values used in the IPC contract, each tied to its wire name. `None`
 * is 0, so a message that leaves this field unset reads back as `None`.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

namespace GaldeVo.Connect.Ipc.Contracts {
  #region Enums
  public enum ApprovalDecisionValue {
    [pbr::OriginalName("APPROVAL_DECISION_VALUE_NONE")] None = 0,
    [pbr::OriginalName("APPROVAL_DECISION_VALUE_APPROVED")] Approved = 1,
    [pbr::OriginalName("APPROVAL_DECISION_VALUE_DENIED")] Denied = 2,
    [pbr::OriginalName("APPROVAL_DECISION_VALUE_REVOKED")] Revoked = 3,
    [pbr::OriginalName("APPROVAL_DECISION_VALUE_BLOCKED")] Blocked = 4,
  }

  #endregion
}

#endregion Designer generated code
