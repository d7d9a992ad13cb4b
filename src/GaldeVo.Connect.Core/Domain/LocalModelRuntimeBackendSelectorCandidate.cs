/*
 * Builds an immutable, display-annotated record that describes one runtime backend, and optionally
 * one device, offered to a selector from inventory items. Create trims or defaults its text
 * inputs, starts a findings list, and returns an unavailable candidate at once when no backend is
 * given. Otherwise it builds a backend/device selection, validates it, and combines that verdict
 * with each inventory item's SelectionAllowed flag to decide whether the candidate is selectable
 * for generation. Every candidate Create returns has all four authority flags false, and its
 * findings are de-duplicated with ordinal comparison.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Properties are init-only, so a candidate is fixed once built; Create sets them together so that
/// status, flags and findings agree.
/// </summary>
public sealed record LocalModelRuntimeBackendSelectorCandidate
{
    [Display(Name = "Candidate Available")]
    public bool CandidateAvailable { get; init; }

    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = string.Empty;

    [Display(Name = "Candidate Kind")]
    public string CandidateKind { get; init; } = string.Empty;

    [Display(Name = "Preference")]
    public LocalModelRuntimeOffloadPreference Preference { get; init; }

    [Display(Name = "Selection")]
    public LocalModelRuntimeBackendDeviceSelection Selection { get; init; } = LocalModelRuntimeBackendDeviceSelection.Empty;

    [Display(Name = "Backend Display Name")]
    public string BackendDisplayName { get; init; } = string.Empty;

    [Display(Name = "Device Display Name")]
    public string DeviceDisplayName { get; init; } = string.Empty;

    [Display(Name = "Backend Selectable")]
    public bool BackendSelectable { get; init; }

    [Display(Name = "Device Selectable")]
    public bool DeviceSelectable { get; init; }

    [Display(Name = "Selector Selectable For Generation")]
    public bool SelectorSelectableForGeneration { get; init; }

    [Display(Name = "Runtime Execution Authority Granted")]
    public bool RuntimeExecutionAuthorityGranted { get; init; }

    [Display(Name = "Provider API Authority Granted")]
    public bool ProviderApiAuthorityGranted { get; init; }

    [Display(Name = "Network Authority Granted")]
    public bool NetworkAuthorityGranted { get; init; }

    [Display(Name = "Command Execution Authority Granted")]
    public bool CommandExecutionAuthorityGranted { get; init; }

    [Display(Name = "Status")]
    public string StatusText { get; init; } = string.Empty;

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    public static LocalModelRuntimeBackendSelectorCandidate Create(
        string requiredFor,
        string candidateKind,
        LocalModelRuntimeOffloadPreference preference,
        LocalModelRuntimeBackendInventoryItem? backend,
        LocalModelRuntimeDeviceInventoryItem? device,
        LocalModelRuntimeBackendInventory inventory)
    {
        ArgumentNullException.ThrowIfNull(inventory);

        // Blank or whitespace input falls back to a fixed phrase; otherwise surrounding spaces are
        // dropped, so "  chat " becomes "chat".
        var normalizedRequiredFor = string.IsNullOrWhiteSpace(requiredFor)
            ? "Required For local runtime selector review"
            : requiredFor.Trim();
        var normalizedKind = string.IsNullOrWhiteSpace(candidateKind) ? "runtime" : candidateKind.Trim();
        var findings = new List<string>
        {
            $"Runtime selector candidate: {normalizedRequiredFor}.",
            "Runtime selector candidate: selector persistence does not approve worker start, model activation, provider APIs, network access, telemetry, or command execution."
        };

        // Without a backend there is nothing to validate, so the candidate keeps the default
        // Selection, empty display names and all-false flags.
        if (backend is null)
        {
            findings.Add($"Runtime selector candidate blocked: no inventory backend satisfies {normalizedRequiredFor}.");
            return new LocalModelRuntimeBackendSelectorCandidate
            {
                CandidateAvailable = false,
                RequiredFor = normalizedRequiredFor,
                CandidateKind = normalizedKind,
                Preference = preference,
                StatusText = "No inventory-backed selector candidate is available.",
                Findings = findings.Distinct(StringComparer.Ordinal).ToList()
            };
        }

        // A missing device is passed as an empty device id, so the selection carries the backend
        // alone. The validation findings are added after the two opening lines.
        var selectionEvidence = LocalModelRuntimeBackendDeviceSelection
            .Create(backend.BackendId, device?.DeviceId ?? string.Empty)
            .Validate("Runtime selector candidate");
        findings.AddRange(selectionEvidence.Findings);

        var backendSelectable = backend.SelectionAllowed;
        // With no device, nothing blocks on the device side, so it counts as selectable.
        var deviceSelectable = device?.SelectionAllowed ?? true;
        // All three must hold. For example, an accepted selection whose backend has
        // SelectionAllowed false still yields false here.
        var selectorSelectableForGeneration = selectionEvidence.IsAccepted
            && backendSelectable
            && deviceSelectable;

        if (selectorSelectableForGeneration)
        {
            findings.Add("Runtime selector candidate: backend and device are selectable in inventory; runtime readiness still requires active model, sidecar, hardware, worker, native package, and approval evidence.");
        }
        else
        {
            findings.Add("Runtime selector candidate: backend or device remains diagnostic-only or unavailable for generation until readiness evidence accepts it.");
        }

        return new LocalModelRuntimeBackendSelectorCandidate
        {
            CandidateAvailable = selectionEvidence.IsAccepted,
            RequiredFor = normalizedRequiredFor,
            CandidateKind = normalizedKind,
            Preference = preference,
            Selection = selectionEvidence.Selection,
            BackendDisplayName = backend.DisplayName,
            DeviceDisplayName = device?.DisplayName ?? string.Empty,
            BackendSelectable = backendSelectable,
            DeviceSelectable = deviceSelectable,
            SelectorSelectableForGeneration = selectorSelectableForGeneration,
            RuntimeExecutionAuthorityGranted = false,
            ProviderApiAuthorityGranted = false,
            NetworkAuthorityGranted = false,
            CommandExecutionAuthorityGranted = false,
            StatusText = selectorSelectableForGeneration
                ? "Inventory selector candidate is selectable; readiness evidence still controls worker start."
                : "Inventory selector candidate is visible; generation remains blocked by readiness evidence.",
            Findings = findings.Distinct(StringComparer.Ordinal).ToList()
        };
    }
}
