namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Decides whether the provider may open the local API for one turn: the runtime gate must carry a
/// safe binding and the worker must be streaming-ready; until then the API is held closed.
/// </summary>
public sealed record LocalModelProviderLocalApiStreamActivationEvidence(
    bool IsAccepted,
    bool RuntimeLocalApiEnabled,
    LocalModelLocalApiBinding RuntimeLocalApiBinding,
    bool ProviderLocalApiEnabled,
    LocalModelLocalApiBinding ProviderLocalApiBinding,
    bool StreamingReady,
    IReadOnlyList<string> Findings)
{
    public static LocalModelProviderLocalApiStreamActivationEvidence Create(
        LocalModelProviderTurnOutcome outcome,
        LocalModelRuntimeReadiness readiness,
        LocalModelWorkerSessionStartResult? workerSession)
    {
        ArgumentNullException.ThrowIfNull(readiness);

        var binding = LocalModelLocalApiBindingApprovalEvidence.FromReadiness(readiness, "Provider local API activation");
        // Both conditions must hold, so a StreamingReady outcome with a null session or with
        // streaming off stays not ready.
        var streamingReady = outcome == LocalModelProviderTurnOutcome.StreamingReady
            && workerSession?.StreamingEnabled == true;
        var providerEnabled = binding.IsSafe && readiness.LocalApiEnabled && streamingReady;
        var findings = new List<string>(binding.Findings);
        // The held-closed finding is added only when the binding audit passed and the runtime API
        // is enabled. A disabled runtime API gets no such finding.
        if (binding.IsSafe && readiness.LocalApiEnabled && !streamingReady)
        {
            findings.Add("Provider local API activation: held closed until the worker session is streaming-ready.");
        }

        // IsAccepted follows only the binding audit. For example, an audit with no findings and an
        // enabled API but no streaming session gives accepted true, provider enabled false, and
        // provider binding Disabled.
        return new LocalModelProviderLocalApiStreamActivationEvidence(
            IsAccepted: binding.IsSafe,
            RuntimeLocalApiEnabled: readiness.LocalApiEnabled,
            RuntimeLocalApiBinding: readiness.LocalApiBinding,
            ProviderLocalApiEnabled: providerEnabled,
            ProviderLocalApiBinding: providerEnabled ? readiness.LocalApiBinding : LocalModelLocalApiBinding.Disabled,
            StreamingReady: streamingReady,
            Findings: findings);
    }
}
