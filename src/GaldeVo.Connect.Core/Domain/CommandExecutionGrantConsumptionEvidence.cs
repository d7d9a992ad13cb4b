/*
 * Builds a pre-dispatch verdict on whether a local permission grant may be consumed for a
 * requested command action, and keeps every intermediate check so the outcome can be shown and
 * audited. Create derives each boolean from the grant, the trimmed action identity and the
 * observation time. It asks CommandExecutionGateBindingEvidence to judge the scope against
 * settings and folds in a LocalCommandDispatchBoundaryEvidence built with every flag false.
 * Blocking reasons accumulate in Findings in check order. The returned record never reports
 * dispatch as executed or any external authority as allowed.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record CommandExecutionGrantConsumptionEvidence
{
    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = "Required For Command Execution Active Grant Consumption";

    [Display(Name = "Is Accepted")]
    public bool IsAccepted { get; init; }

    [Display(Name = "Active Grant Present")]
    public bool ActiveGrantPresent { get; init; }

    [Display(Name = "Grant Is Active")]
    public bool GrantIsActive { get; init; }

    [Display(Name = "Grant Type Matched")]
    public bool GrantTypeMatched { get; init; }

    [Display(Name = "Scope Matched")]
    public bool ScopeMatched { get; init; }

    [Display(Name = "Action ID Matched")]
    public bool ActionIdMatched { get; init; }

    [Display(Name = "Gate Binding Accepted")]
    public bool GateBindingAccepted { get; init; }

    [Display(Name = "Command Planning Boundary Accepted")]
    public bool CommandPlanningBoundaryAccepted { get; init; }

    [Display(Name = "Command Dispatch Executed")]
    public bool CommandDispatchExecuted { get; init; }

    [Display(Name = "Public Site Dispatch Allowed")]
    public bool PublicSiteDispatchAllowed { get; init; }

    [Display(Name = "Provider API Authority Allowed")]
    public bool ProviderApiAuthorityAllowed { get; init; }

    [Display(Name = "Wiki Authority Grant Allowed")]
    public bool WikiAuthorityGrantAllowed { get; init; }

    [Display(Name = "SOLVELIA Authority Grant Allowed")]
    public bool SolveliaAuthorityGrantAllowed { get; init; }

    [Display(Name = "Grant")]
    public string GrantId { get; init; } = string.Empty;

    [Display(Name = "Request")]
    public string RequestId { get; init; } = string.Empty;

    [Display(Name = "Grant Expires Utc")]
    public DateTimeOffset GrantExpiresUtc { get; init; }

    [Display(Name = "Requested Action ID")]
    public string RequestedActionId { get; init; } = string.Empty;

    [Display(Name = "Scope")]
    public CommandExecutionScope Scope { get; init; } = new();

    [Display(Name = "Gate Binding Evidence")]
    public CommandExecutionGateBindingEvidence GateBindingEvidence { get; init; } = new();

    [Display(Name = "Dispatch Boundary Evidence")]
    public LocalCommandDispatchBoundaryEvidence DispatchBoundaryEvidence { get; init; } = new();

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];

    /// <summary>
    /// Acceptance needs every check to pass: a grant is present and active at observedUtc, its
    /// request type is exactly "command.execution", its scope is a CommandExecutionScope, the
    /// action is non-blank and matches that scope, and both the gate binding and the boundary
    /// evidence accept. A null grant yields empty IDs and a default expiry rather than an
    /// exception.
    /// </summary>
    public static CommandExecutionGrantConsumptionEvidence Create(
        AppSettings settings,
        LocalPermissionGrant? grant,
        string requestedActionId,
        DateTimeOffset observedUtc)
    {
        var findings = new List<string>();
        // Null becomes empty and surrounding whitespace is trimmed, so "  deploy " compares as
        // "deploy"; the ordinal comparison below still rejects "Deploy".
        var normalizedActionId = requestedActionId?.Trim() ?? string.Empty;
        // A foreign or missing scope is replaced by an empty CommandExecutionScope, so later reads
        // of scope.ActionId and the returned Scope are never null.
        var scope = grant?.Scope as CommandExecutionScope ?? new CommandExecutionScope();
        var activeGrantPresent = grant is not null;
        var grantIsActive = grant?.IsActiveAt(observedUtc) == true;
        var grantTypeMatched = string.Equals(
            grant?.RequestType,
            "command.execution",
            StringComparison.Ordinal);
        var scopeMatched = grant?.Scope is CommandExecutionScope;
        var actionNonEmpty = !string.IsNullOrWhiteSpace(normalizedActionId);
        var actionIdMatched = actionNonEmpty
            && scopeMatched
            && string.Equals(scope.ActionId, normalizedActionId, StringComparison.Ordinal);

        // The gate binding sees only a genuine command scope; a mismatched scope is passed as null
        // rather than as the empty fallback.
        var gateBinding = CommandExecutionGateBindingEvidence.Create(settings, scopeMatched ? scope : null);
        var boundaryEvidence = LocalCommandDispatchBoundaryEvidence.Create(
            "command execution grant consumption",
            false,
            false,
            false,
            false,
            false,
            false,
            false,
            false,
            false);

        if (!activeGrantPresent)
        {
            findings.Add("Command execution grant consumption blocked: active grant is required.");
        }

        if (activeGrantPresent && !grantIsActive)
        {
            // A revocation timestamp selects the no-longer-active message; any other inactivity is
            // reported as expiry.
            findings.Add(grant?.RevokedUtc.HasValue == true
                ? "Command execution grant consumption blocked: grant is no longer active."
                : "Command execution grant consumption blocked: approval expired before pre-dispatch consumption.");
        }

        // Type and scope findings are guarded by grant presence, so a missing grant reports one
        // reason instead of three.
        if (activeGrantPresent && !grantTypeMatched)
        {
            findings.Add("Command execution grant consumption blocked: grant type is not command execution.");
        }

        if (activeGrantPresent && !scopeMatched)
        {
            findings.Add("Command execution grant consumption blocked: grant scope is not command execution scope.");
        }

        if (!actionNonEmpty)
        {
            findings.Add("Command execution grant consumption blocked: requested action identity is required.");
        }

        // A mismatch is reported only when both sides are usable, because blank actions and wrong
        // scopes already have their own finding.
        if (actionNonEmpty && scopeMatched && !actionIdMatched)
        {
            findings.Add("Command execution grant consumption blocked: requested action identity does not match the active grant scope.");
        }

        if (!gateBinding.IsAccepted)
        {
            findings.Add("Command execution grant consumption blocked: active gate binding did not accept the grant scope.");
        }

        var isAccepted = activeGrantPresent
            && grantIsActive
            && grantTypeMatched
            && scopeMatched
            && actionIdMatched
            && gateBinding.IsAccepted
            && boundaryEvidence.IsAccepted;

        // Every blocking condition contradicts acceptance, so this note never appears alongside a
        // blocking finding.
        if (isAccepted)
        {
            findings.Add("Command execution grant consumption accepted for pre-dispatch boundary.");
        }

        // CommandPlanningBoundaryAccepted mirrors the overall verdict, while the dispatch and
        // authority flags are fixed false: this evidence clears only the planning boundary and
        // dispatches nothing.
        return new CommandExecutionGrantConsumptionEvidence
        {
            IsAccepted = isAccepted,
            ActiveGrantPresent = activeGrantPresent,
            GrantIsActive = grantIsActive,
            GrantTypeMatched = grantTypeMatched,
            ScopeMatched = scopeMatched,
            ActionIdMatched = actionIdMatched,
            GateBindingAccepted = gateBinding.IsAccepted,
            CommandPlanningBoundaryAccepted = isAccepted,
            CommandDispatchExecuted = false,
            PublicSiteDispatchAllowed = false,
            ProviderApiAuthorityAllowed = false,
            WikiAuthorityGrantAllowed = false,
            SolveliaAuthorityGrantAllowed = false,
            GrantId = grant?.GrantId ?? string.Empty,
            RequestId = grant?.RequestId ?? string.Empty,
            GrantExpiresUtc = grant?.ExpiresUtc ?? default,
            RequestedActionId = normalizedActionId,
            Scope = scope,
            GateBindingEvidence = gateBinding,
            DispatchBoundaryEvidence = boundaryEvidence,
            Findings = findings
        };
    }
}
