/*
 * Decides whether the local model API may be exposed, and on which binding, and records the
 * decision as audit evidence. Resolve turns a user approval flag and a requested binding into a
 * decision. Every path in Resolve returns IsSafe true with exactly one finding, and a blocked
 * request falls back to Disabled. FromReadiness instead checks an existing runtime readiness
 * record and reports each inconsistency as a finding. ToAuditDetails reduces either kind of result
 * to flat string key/value pairs.
 */
namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelLocalApiBindingApprovalEvidence(
    bool IsSafe,
    bool BindingRequestAccepted,
    bool LocalApiEnabled,
    LocalModelLocalApiBinding Binding,
    IReadOnlyList<string> Findings)
{
    public static LocalModelLocalApiBindingApprovalEvidence Resolve(
        bool userApprovedLocalApi,
        LocalModelLocalApiBinding requestedBinding)
    {
        // A Disabled request is accepted without checking approval, because it exposes nothing.
        if (requestedBinding == LocalModelLocalApiBinding.Disabled)
        {
            return Safe(
                bindingRequestAccepted: true,
                localApiEnabled: false,
                binding: LocalModelLocalApiBinding.Disabled,
                finding: "Local API remains disabled.");
        }

        // This check comes before the approval check, so an unsupported binding is blocked even
        // when the user has approved it.
        if (!IsAllowedExposedBinding(requestedBinding))
        {
            return Safe(
                bindingRequestAccepted: false,
                localApiEnabled: false,
                binding: LocalModelLocalApiBinding.Disabled,
                finding: "Local API request blocked: unsupported local API binding.");
        }

        if (!userApprovedLocalApi)
        {
            return Safe(
                bindingRequestAccepted: false,
                localApiEnabled: false,
                binding: LocalModelLocalApiBinding.Disabled,
                finding: "Local API request blocked: user approval is required.");
        }

        // Earlier checks leave only NamedPipe or Loopback127001 here, so any other value is
        // Loopback127001. The returned binding is set explicitly rather than echoing the request.
        if (requestedBinding != LocalModelLocalApiBinding.NamedPipe)
        {
            return Safe(
                bindingRequestAccepted: true,
                localApiEnabled: true,
                binding: LocalModelLocalApiBinding.Loopback127001,
                finding: "Local API enabled for 127.0.0.1 loopback binding only.");
        }

        return Safe(
            bindingRequestAccepted: true,
            localApiEnabled: true,
            binding: LocalModelLocalApiBinding.NamedPipe,
            finding: "Local API enabled for named-pipe binding only.");
    }

    /// <summary>
    /// Collects one finding per broken rule instead of stopping at the first, so several findings
    /// can arise together. For example, LocalApiEnabled with a Disabled binding adds both the
    /// inconsistency finding and the unsupported-binding finding. A request counts as accepted only
    /// when there are no findings and the API is enabled. A disabled, consistent readiness is
    /// therefore safe but not accepted.
    /// </summary>
    public static LocalModelLocalApiBindingApprovalEvidence FromReadiness(
        LocalModelRuntimeReadiness readiness,
        string findingPrefix)
    {
        ArgumentNullException.ThrowIfNull(readiness);

        var findings = new List<string>();
        // A null or blank prefix falls back to the default label; otherwise surrounding whitespace
        // is trimmed.
        var prefix = string.IsNullOrWhiteSpace(findingPrefix) ? "Local API binding" : findingPrefix.Trim();
        if (readiness.LocalApiEnabled && readiness.LocalApiBinding == LocalModelLocalApiBinding.Disabled)
        {
            findings.Add($"{prefix}: local API binding state is inconsistent.");
        }

        if (!readiness.LocalApiEnabled && readiness.LocalApiBinding != LocalModelLocalApiBinding.Disabled)
        {
            findings.Add($"{prefix}: disabled local API must not carry an exposed binding.");
        }

        if (readiness.LocalApiEnabled && !IsAllowedExposedBinding(readiness.LocalApiBinding))
        {
            findings.Add($"{prefix}: local API binding must be disabled, named-pipe, or 127.0.0.1 loopback only.");
        }

        // The checks from here on apply only when the API is enabled, so a disabled readiness
        // cannot trip them.
        if (readiness.LocalApiEnabled &&
            readiness.GateState != LocalModelRuntimeGateState.ReadyForWorker)
        {
            findings.Add($"{prefix}: local API exposure requires worker-ready runtime readiness.");
        }

        if (readiness.LocalApiEnabled && !readiness.RuntimeExecutionAllowed)
        {
            findings.Add($"{prefix}: local API exposure requires runtime execution readiness.");
        }

        if (readiness.LocalApiEnabled && !readiness.StreamingSupported)
        {
            findings.Add($"{prefix}: local API exposure requires streaming-supported runtime readiness.");
        }

        // The readiness binding is reported as given, even when findings mark it unsafe.
        return new LocalModelLocalApiBindingApprovalEvidence(
            IsSafe: findings.Count == 0,
            BindingRequestAccepted: findings.Count == 0 && readiness.LocalApiEnabled,
            LocalApiEnabled: readiness.LocalApiEnabled,
            Binding: readiness.LocalApiBinding,
            Findings: findings);
    }

    /// <summary>
    /// Booleans are written as lowercase invariant "true"/"false". Only the finding count is
    /// emitted, not the finding texts. Lookups on the returned dictionary ignore key case.
    /// </summary>
    public IReadOnlyDictionary<string, string> ToAuditDetails()
    {
        return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["localApiBindingSafe"] = IsSafe.ToString().ToLower(System.Globalization.CultureInfo.InvariantCulture),
            ["localApiBindingRequestAccepted"] = BindingRequestAccepted.ToString().ToLower(System.Globalization.CultureInfo.InvariantCulture),
            ["localApiBindingFindingCount"] = Findings.Count.ToString(System.Globalization.CultureInfo.InvariantCulture)
        };
    }

    private static bool IsAllowedExposedBinding(LocalModelLocalApiBinding binding)
    {
        return binding is LocalModelLocalApiBinding.NamedPipe or LocalModelLocalApiBinding.Loopback127001;
    }

    /// <summary>
    /// Fixes IsSafe to true and wraps the single finding in a one-element list. Resolve signals
    /// blocked requests through BindingRequestAccepted and the Disabled binding instead.
    /// </summary>
    private static LocalModelLocalApiBindingApprovalEvidence Safe(
        bool bindingRequestAccepted,
        bool localApiEnabled,
        LocalModelLocalApiBinding binding,
        string finding)
    {
        return new LocalModelLocalApiBindingApprovalEvidence(
            IsSafe: true,
            BindingRequestAccepted: bindingRequestAccepted,
            LocalApiEnabled: localApiEnabled,
            Binding: binding,
            Findings: [finding]);
    }
}
