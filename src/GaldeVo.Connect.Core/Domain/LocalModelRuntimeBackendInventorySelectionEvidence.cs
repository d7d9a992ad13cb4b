using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Carries normalized backend selection evidence with explicit findings.
/// Accepted evidence still does not imply generation availability until device inventory materialization succeeds.
/// </summary>
/// <param name="IsAccepted">Whether backend selection evidence is internally consistent.</param>
/// <param name="Inventory">Normalized local device inventory.</param>
/// <param name="Findings">Deterministic selection findings.</param>
public sealed record LocalModelRuntimeBackendInventorySelectionEvidence(
    bool IsAccepted,
    LocalModelRuntimeBackendInventory Inventory,
    IReadOnlyList<string> Findings);
