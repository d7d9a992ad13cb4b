namespace GaldeVo.Connect.Core.Domain;

public static class SolveliaLmRuntimeHandoffArchiveStateExtensions
{
    /// <summary>
    /// Returns BlockedText for Blocked and AcceptedText for every other state.
    /// </summary>
    public static string ToBlockedString(
        this SolveliaLmRuntimeHandoffArchiveState state,
        string BlockedText,
        string AcceptedText) =>
        state == SolveliaLmRuntimeHandoffArchiveState.Blocked ? BlockedText : AcceptedText;
}
