/*
 * Turns an already evaluated readiness summary into one compact card of display strings for the
 * operator. Create rebuilds gate state from the summary and asks the gate definitions for the
 * first blocked gate. That gate's label becomes the primary action. Readiness, status and progress
 * text are copied from the summary, so the card never re-evaluates the request itself.
 */
using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Adapter-safe operator card for the first local model test action.
/// </summary>
public sealed record LocalModelHubRunReadinessCard
{
    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = "Required For First Local Chat Action Card";

    [Display(Name = "Title")]
    public string Title { get; init; } = string.Empty;

    [Display(Name = "Action State")]
    public string ActionState { get; init; } = string.Empty;

    [Display(Name = "Ready")]
    public bool Ready { get; init; }

    [Display(Name = "Status Text")]
    public string StatusText { get; init; } = string.Empty;

    [Display(Name = "Gate Progress Text")]
    public string GateProgressText { get; init; } = string.Empty;

    [Display(Name = "Primary Action Label")]
    public string PrimaryActionLabel { get; init; } = string.Empty;

    [Display(Name = "Supporting Action Text")]
    public string SupportingActionText { get; init; } = string.Empty;

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Creates an adapter-safe operator card from an already evaluated summary.
    /// </summary>
    /// <param name="summary">Readiness summary.</param>
    /// <returns>Operator card.</returns>
    public static LocalModelHubRunReadinessCard Create(LocalModelHubRunReadinessSummary summary)
    {
        // A null summary throws ArgumentNullException before any gate lookup runs.
        ArgumentNullException.ThrowIfNull(summary);

        // The gate lookup works on gate state rather than on the summary, so the state is rebuilt
        // here and then searched for the first gate that is not ready.
        var blockedState = LocalModelHubRunReadinessGateState.FromSummary(summary);
        var blockedGate = LocalModelHubRunReadinessGateDefinition.FirstBlocked(blockedState);
        // A null result from FirstBlocked means no gate is blocked, and the label falls back to
        // "Run Local Test".
        var primaryActionLabel = blockedGate?.PrimaryActionLabel ?? "Run Local Test";

        // Title, ActionState, StatusText and SupportingActionText all branch on summary.Ready.
        // When not ready, StatusText reuses the summary's NextRequiredAction, which can be the
        // progress-phase review message rather than a gate's own action text.
        return new LocalModelHubRunReadinessCard
        {
            Title = summary.Ready ? "Ready to run a local test" : "Next step for first local chat",
            ActionState = summary.Ready ? "Ready" : "Required Action",
            Ready = summary.Ready,
            StatusText = summary.Ready
                ? "All local run gates are ready; GaldeVo can start the reviewed local model after the owner runs the test."
                : summary.NextRequiredAction,
            GateProgressText = summary.ProgressText,
            PrimaryActionLabel = primaryActionLabel,
            SupportingActionText = summary.Ready
                ? "The prompt stays in this desktop session and evidence stays display-safe."
                : "Complete the named gate before GaldeVo can start local token generation.",
            Findings =
            [
                "Required For First Local Chat Action Card: one compact operator card is derived from the readiness summary.",
                $"ReadinessCardPrimaryAction: {primaryActionLabel}",
                $"ReadinessCardReady: {summary.Ready.ToString(CultureInfo.InvariantCulture)}",
                "ReadinessCardExcludesPromptGeneratedTextSourceUriCredentialsProviderApisAndTelemetry: True"
            ]
        };
    }
}
