/*
 * Holds one read-only report of a Windows build and test remediation run. It carries labels, a
 * timestamp, installer statuses, lists of command attempts, UI route checks, category statuses,
 * log capture items and notes, and status texts. Several get-only properties are aliases that
 * return the same backing string or list on each read, so they stay in step with their source. Two
 * computed flags summarize the command and route lists on each read. ToString prints every member,
 * including the aliases and flags, in a fixed order.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Under record equality, list properties are compared by reference, so two snapshots holding equal
/// but separate lists are not equal.
/// </summary>
public sealed record WindowsBuildRemediationSnapshot
{
    /// <summary>
    /// Nothing here assigns a snapshot id, so it stays empty unless the creator sets it.
    /// </summary>
    [Display(Name = "Snapshot")]
    public string SnapshotId { get; init; } = string.Empty;

    /// <summary>
    /// AppVersion and ReleaseVersion share a default but are separate init properties, and setting
    /// one leaves the other unchanged.
    /// </summary>
    [Display(Name = "App Version")]
    public string AppVersion { get; init; } = "0.2.12.0";

    [Display(Name = "Release Version")]
    public string ReleaseVersion { get; init; } = "0.2.12.0";

    [Display(Name = "Release Phase")]
    public string ReleasePhase { get; init; } = "Phase 2.9";

    [Display(Name = "Release Name")]
    public string ReleaseName { get; init; } = "Phase 2.9 Windows Build/Test Remediation and UI Validation Stabilization";

    /// <summary>
    /// Without an initializer, an unset GeneratedUtc is default(DateTimeOffset), the minimum value
    /// with a zero offset.
    /// </summary>
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Environment Summary")]
    public string EnvironmentSummary { get; init; } = string.Empty;

    [Display(Name = "Local Evidence Path")]
    public string LocalEvidencePath { get; init; } = string.Empty;

    /// <summary>
    /// The value is read from LocalEvidencePath each time, so a with-expression that changes the
    /// evidence path also changes this.
    /// </summary>
    [Display(Name = "Local Snapshot Path")]
    public string LocalSnapshotPath => LocalEvidencePath;

    [Display(Name = "Public Installer Status")]
    public string PublicInstallerStatus { get; init; } = "not_live";

    [Display(Name = "Signed Installer Status")]
    public string SignedInstallerStatus { get; init; } = "pending_windows_build_signing_validation";

    /// <summary>
    /// The empty default keeps AnyCommandExecutedByApp from calling Any on null, which would throw
    /// ArgumentNullException if a caller set this list to null.
    /// </summary>
    [Display(Name = "Command Attempts")]
    public IReadOnlyList<WindowsBuildCommandAttemptRecord> CommandAttempts { get; init; } = Array.Empty<WindowsBuildCommandAttemptRecord>();

    /// <summary>
    /// Returns the same list instance as CommandAttempts, not a copy.
    /// </summary>
    [Display(Name = "Command Results")]
    public IReadOnlyList<WindowsBuildCommandAttemptRecord> CommandResults => CommandAttempts;

    /// <summary>
    /// NavigationItems, NavigationResults and UiRouteResults all return this same list.
    /// </summary>
    [Display(Name = "UI Navigation Items")]
    public IReadOnlyList<UiNavigationValidationItem> UiNavigationItems { get; init; } = Array.Empty<UiNavigationValidationItem>();

    [Display(Name = "Navigation Items")]
    public IReadOnlyList<UiNavigationValidationItem> NavigationItems => UiNavigationItems;

    [Display(Name = "Navigation Results")]
    public IReadOnlyList<UiNavigationValidationItem> NavigationResults => UiNavigationItems;

    [Display(Name = "UI Route Results")]
    public IReadOnlyList<UiNavigationValidationItem> UiRouteResults => UiNavigationItems;

    [Display(Name = "Release Validation Categories")]
    public IReadOnlyList<ReleaseValidationCategoryStatus> ReleaseValidationCategories { get; init; } = Array.Empty<ReleaseValidationCategoryStatus>();

    [Display(Name = "Log Capture Items")]
    public IReadOnlyList<ReleaseValidationLogCaptureItem> LogCaptureItems { get; init; } = Array.Empty<ReleaseValidationLogCaptureItem>();

    [Display(Name = "Release Readiness Notes")]
    public IReadOnlyList<string> ReleaseReadinessNotes { get; init; } = Array.Empty<string>();

    [Display(Name = "Windows Validation Status")]
    public string WindowsValidationStatus { get; init; } = "Not run by the app. Must be executed on a Windows validation machine.";

    [Display(Name = "UI Stabilization Status")]
    public string UiStabilizationStatus { get; init; } = "Critical routes are statically cataloged; manual WinUI smoke remains pending.";

    /// <summary>
    /// Returns false for an empty list and true as soon as one attempt reports IsExecutedByApp, and
    /// it re-runs the query on every read.
    /// </summary>
    [Display(Name = "Any Command Executed By App")]
    public bool AnyCommandExecutedByApp => CommandAttempts.Any(static command => command.IsExecutedByApp);

    /// <summary>
    /// Only critical routes are checked, so a non-critical route with blank names is ignored. With
    /// an empty list or no critical routes the result is true. With two critical routes where one
    /// has a view-model name of only spaces, the result is false.
    /// </summary>
    [Display(Name = "All Required Routes Represented")]
    public bool AllRequiredRoutesRepresented => UiNavigationItems
        .Where(static route => route.IsCriticalRoute)
        .All(static route => !string.IsNullOrWhiteSpace(route.ExpectedPageTypeName) && !string.IsNullOrWhiteSpace(route.ExpectedViewModelTypeName));

    [Display(Name = "Runtime Boundary Summary")]
    public string RuntimeBoundarySummary { get; init; } = "Runtime endpoint access remains disabled. No localhost fetch, filesystem read, command execution, MCP relay, tunnel, telemetry transmission, upload, or arbitrary agent connection is active.";

    [Display(Name = "Next Safe Action")]
    public string NextSafeAction { get; init; } = "Run restore/build/test/format/boundary scripts on Windows, capture exact logs, then remediate any real compiler or test failures without weakening boundaries.";

    /// <summary>
    /// Produces text of the form "WindowsBuildRemediationSnapshot { SnapshotId = ...,
    /// NextSafeAction = ... }".
    /// </summary>
    public override string ToString()
    {
        var sb = new System.Text.StringBuilder();
        sb.Append("WindowsBuildRemediationSnapshot");
        sb.Append(" { ");
        // PrintMembers returns true in every case, so the space before the closing brace is always
        // written.
        if (PrintMembers(sb))
        {
            sb.Append(' ');
        }
        sb.Append('}');
        return sb.ToString();
    }

    /// <summary>
    /// EnsureSufficientExecutionStack throws InsufficientExecutionStackException when the stack is
    /// nearly exhausted, which stops unbounded recursion if nested ToString calls loop. Strings are
    /// cast to object?, so a null value appends nothing.
    /// </summary>
    private bool PrintMembers(System.Text.StringBuilder builder)
    {
        System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append("SnapshotId = ");
        builder.Append((object?)SnapshotId);
        builder.Append(", AppVersion = ");
        builder.Append((object?)AppVersion);
        builder.Append(", ReleaseVersion = ");
        builder.Append((object?)ReleaseVersion);
        builder.Append(", ReleasePhase = ");
        builder.Append((object?)ReleasePhase);
        builder.Append(", ReleaseName = ");
        builder.Append((object?)ReleaseName);
        builder.Append(", GeneratedUtc = ");
        // Formatting goes through the value's own ToString, so the printed timestamp follows the
        // current culture.
        builder.Append(GeneratedUtc);
        builder.Append(", EnvironmentSummary = ");
        builder.Append((object?)EnvironmentSummary);
        builder.Append(", LocalEvidencePath = ");
        builder.Append((object?)LocalEvidencePath);
        builder.Append(", LocalSnapshotPath = ");
        builder.Append((object?)LocalSnapshotPath);
        builder.Append(", PublicInstallerStatus = ");
        builder.Append((object?)PublicInstallerStatus);
        builder.Append(", SignedInstallerStatus = ");
        builder.Append((object?)SignedInstallerStatus);
        builder.Append(", CommandAttempts = ");
        // Lists are appended through their own ToString, and for an array that gives the type name
        // rather than its elements.
        builder.Append(CommandAttempts);
        builder.Append(", CommandResults = ");
        builder.Append(CommandResults);
        builder.Append(", UiNavigationItems = ");
        builder.Append(UiNavigationItems);
        builder.Append(", NavigationItems = ");
        builder.Append(NavigationItems);
        builder.Append(", NavigationResults = ");
        builder.Append(NavigationResults);
        builder.Append(", UiRouteResults = ");
        builder.Append(UiRouteResults);
        builder.Append(", ReleaseValidationCategories = ");
        builder.Append(ReleaseValidationCategories);
        builder.Append(", LogCaptureItems = ");
        builder.Append(LogCaptureItems);
        builder.Append(", ReleaseReadinessNotes = ");
        builder.Append(ReleaseReadinessNotes);
        builder.Append(", WindowsValidationStatus = ");
        builder.Append((object?)WindowsValidationStatus);
        builder.Append(", UiStabilizationStatus = ");
        builder.Append((object?)UiStabilizationStatus);
        builder.Append(", AnyCommandExecutedByApp = ");
        // Both flags are evaluated here, so every ToString call runs their LINQ queries again.
        builder.Append((object)AnyCommandExecutedByApp);
        builder.Append(", AllRequiredRoutesRepresented = ");
        builder.Append((object)AllRequiredRoutesRepresented);
        builder.Append(", RuntimeBoundarySummary = ");
        builder.Append((object?)RuntimeBoundarySummary);
        builder.Append(", NextSafeAction = ");
        builder.Append((object?)NextSafeAction);
        return true;
    }
}
