/*
 * Normalizes a runtime backend/device selection taken from application settings before it is
 * saved, and records why each change was made. Create copies the incoming settings and falls back
 * to Auto when the offload preference is not a defined enum member. It then validates the backend
 * and device selectors through LocalModelRuntimeBackendDeviceSelection, clearing or keeping them
 * depending on that result and the preference. The flags, the normalized settings and the findings
 * are returned together on one immutable record. CreateNormalizationAuditEvent turns that record
 * into a SettingsChanged audit event whose details hold only flags and counts, never the selector
 * text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Describes how a backend/device selection was accepted before it is durably saved into application settings.
/// </summary>
public sealed record AppSettingsRuntimeSelectionEvidence
{
    /// <summary>
    /// Handed to Validate so that findings from the selector check start with this same prefix.
    /// </summary>
    private const string FindingPrefix = "Runtime settings backend/device selection";

    /// <summary>
    /// Gets a value indicating whether runtime offload preference and backend/device selection are accepted.
    /// </summary>
    [Display(Name = "Is Accepted")]
    public bool IsAccepted { get; init; }

    /// <summary>
    /// Gets a value indicating whether preference Accepted is true.
    /// </summary>
    [Display(Name = "Preference Accepted")]
    public bool PreferenceAccepted { get; init; }

    /// <summary>
    /// Gets a value indicating whether selector Accepted is true.
    /// </summary>
    [Display(Name = "Selector Accepted")]
    public bool SelectorAccepted { get; init; }

    /// <summary>
    /// Gets a value indicating whether selection Cleared is true.
    /// </summary>
    [Display(Name = "Selection Cleared")]
    public bool SelectionCleared { get; init; }

    /// <summary>
    /// Gets a value indicating whether normalization Applied is true.
    /// </summary>
    [Display(Name = "Normalization Applied")]
    public bool NormalizationApplied => (!PreferenceAccepted) || (!SelectorAccepted) || SelectionCleared;

    /// <summary>
    /// Gets the settings.
    /// </summary>
    [Display(Name = "Settings")]
    public AppSettings Settings { get; init; } = new();

    /// <summary>
    /// Gets the required For.
    /// </summary>
    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = "Required For Runtime Backend And Device Settings Persistence";

    /// <summary>
    /// Gets the findings.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Creates a display-safe normalization audit event for selector settings.
    /// </summary>
    /// <returns>Creates a new result value.</returns>
    public AuditEvent CreateNormalizationAuditEvent(string actor, DateTimeOffset utcTimestamp, string sourceSurface)
    {
        // A null, empty or whitespace surface becomes a fixed label; any other value is trimmed.
        // The actor argument is handled the same way.
        var normalizedSurface = string.IsNullOrWhiteSpace(sourceSurface) ? "Unknown Local Surface" : sourceSurface.Trim();
        // AuditEvent.Create throws ArgumentException when utcTimestamp has a nonzero offset, so
        // callers must pass a UTC value. Booleans are written as lowercase "true" or "false". For
        // the persisted backend and device, only whether each is non-blank is recorded.
        return AuditEvent.Create(
            AuditEventType.SettingsChanged,
            string.IsNullOrWhiteSpace(actor) ? "GaldeVo Connect" : actor.Trim(),
            utcTimestamp,
            scopeSummary: $"Runtime backend/device settings normalized before persistence for {RequiredFor}.",
            redactionStatus: "Display-safe runtime selector audit; raw backend and device selector text omitted.",
            details: new Dictionary<string, string>
            {
                ["setting"] = "runtimeBackendDeviceSelection",
                ["sourceSurface"] = normalizedSurface,
                ["requiredFor"] = RequiredFor,
                ["normalizationApplied"] = NormalizationApplied.ToString().ToLowerInvariant(),
                ["preferenceAccepted"] = PreferenceAccepted.ToString().ToLowerInvariant(),
                ["selectorAccepted"] = SelectorAccepted.ToString().ToLowerInvariant(),
                ["selectionCleared"] = SelectionCleared.ToString().ToLowerInvariant(),
                ["runtimeOffloadPreference"] = Settings.RuntimeOffloadPreference.ToString(),
                ["backendSelectionPersisted"] = (!string.IsNullOrWhiteSpace(Settings.RuntimePreferredBackendId)).ToString().ToLowerInvariant(),
                ["deviceSelectionPersisted"] = (!string.IsNullOrWhiteSpace(Settings.RuntimePreferredDeviceId)).ToString().ToLowerInvariant(),
                ["findingCount"] = Findings.Count.ToString(CultureInfo.InvariantCulture),
                ["runtimeExecutionAllowed"] = false.ToString().ToLowerInvariant(),
                ["providerApisAllowed"] = false.ToString().ToLowerInvariant()
            });
    }

    /// <summary>
    /// Creates create.
    /// </summary>
    /// <returns>Creates a new result value.</returns>
    public static AppSettingsRuntimeSelectionEvidence Create(AppSettings settings)
    {
        // A null argument is treated as default settings rather than rejected.
        var safeSettings = settings ?? new AppSettings();
        var findings = new List<string>();
        // Enum.IsDefined rejects a value cast from an integer that names no member, such as
        // (LocalModelRuntimeOffloadPreference)99, and the next line replaces it with Auto.
        var preferenceIsAccepted = Enum.IsDefined(safeSettings.RuntimeOffloadPreference);
        var runtimeOffloadPreference = preferenceIsAccepted ? safeSettings.RuntimeOffloadPreference : LocalModelRuntimeOffloadPreference.Auto;
        if (!preferenceIsAccepted)
        {
            findings.Add("Runtime settings: unsupported runtime offload preference was reset to Auto before persistence.");
        }

        var candidateSelection = LocalModelRuntimeBackendDeviceSelection.Create(
            safeSettings.RuntimePreferredBackendId,
            safeSettings.RuntimePreferredDeviceId);

        // The normalized settings start from the ids as the candidate selection returned them, so
        // even an accepted selection is saved in that form.
        var normalizedSettings = safeSettings with
        {
            RuntimeOffloadPreference = runtimeOffloadPreference,
            RuntimePreferredBackendId = candidateSelection.PreferredBackendId,
            RuntimePreferredDeviceId = candidateSelection.PreferredDeviceId
        };

        // This stays false unless one of the branches below discards selectors.
        var selectionWasCleared = false;
        var selectionEvidence = candidateSelection.Validate(FindingPrefix);
        var selectorIsAccepted = selectionEvidence.IsAccepted;
        findings.AddRange(selectionEvidence.Findings);

        // GpuRequired needs both a backend and a device. For example, GpuRequired with a backend
        // set but a blank device means the selector is rejected, SelectionCleared becomes true,
        // the preference drops to Auto and both ids are emptied. If neither id was set, nothing
        // was cleared and SelectionCleared stays false, but NormalizationApplied is still true
        // because SelectorAccepted is false.
        if (selectionEvidence.IsAccepted && runtimeOffloadPreference == LocalModelRuntimeOffloadPreference.GpuRequired &&
            (!selectionEvidence.Selection.HasBackendSelection || !selectionEvidence.Selection.HasDeviceSelection))
        {
            selectorIsAccepted = false;
            selectionWasCleared = selectionEvidence.Selection.HasBackendSelection || selectionEvidence.Selection.HasDeviceSelection;
            normalizedSettings = normalizedSettings with
            {
                RuntimeOffloadPreference = LocalModelRuntimeOffloadPreference.Auto,
                RuntimePreferredBackendId = string.Empty,
                RuntimePreferredDeviceId = string.Empty
            };
            findings.Add("Runtime settings: GPU-required preference is Required For a selected backend and backend-local device; selection was reset to Auto before persistence.");
        }
        else if (!selectionEvidence.IsAccepted)
        {
            selectionWasCleared = true;
            // A failed selector check empties both ids. GpuRequired cannot stand without them, so
            // it is downgraded to Auto, while other preferences are kept.
            normalizedSettings = normalizedSettings with
            {
                RuntimeOffloadPreference = runtimeOffloadPreference == LocalModelRuntimeOffloadPreference.GpuRequired ? LocalModelRuntimeOffloadPreference.Auto : runtimeOffloadPreference,
                RuntimePreferredBackendId = string.Empty,
                RuntimePreferredDeviceId = string.Empty
            };
            findings.Add("Runtime settings: invalid backend/device selectors were cleared before persistence.");
            // This text matches the GPU-required finding above; the Distinct call at the end
            // removes any repeated message.
            if (runtimeOffloadPreference == LocalModelRuntimeOffloadPreference.GpuRequired)
            {
                findings.Add("Runtime settings: GPU-required preference is Required For a selected backend and backend-local device; selection was reset to Auto before persistence.");
            }
        }
        else if (runtimeOffloadPreference == LocalModelRuntimeOffloadPreference.CpuOnly &&
            (selectionEvidence.Selection.HasBackendSelection || selectionEvidence.Selection.HasDeviceSelection))
        {
            // CpuOnly with selectors keeps them unchanged. Only a finding is added here, and no
            // flag is altered.
            findings.Add("Runtime settings: CPU-only preference preserves display-safe selectors for settings; worker handoff clears selectors before execution.");
        }

        // This ensures Findings always has at least one entry on return.
        if (findings.Count == 0)
        {
            findings.Add("Runtime settings: backend/device selection accepted for persistence.");
        }

        // IsAccepted is true only when both the preference and the selector were accepted.
        // Findings are deduplicated using ordinal string comparison.
        return new AppSettingsRuntimeSelectionEvidence
        {
            IsAccepted = preferenceIsAccepted && selectorIsAccepted,
            PreferenceAccepted = preferenceIsAccepted,
            SelectorAccepted = selectorIsAccepted,
            SelectionCleared = selectionWasCleared,
            Settings = normalizedSettings,
            Findings = findings.Distinct(StringComparer.Ordinal).ToList()
        };
    }
}
