/*
 * Turns an optionally selected registry entry into a read-only answer on whether it may be
 * activated, along with a status message. Create checks three things in order: that an entry is
 * selected, that its id is usable, and that
 * LocalModelRegistryEntryTrustEvidence.ForActivationSelection accepts it. Any failure leaves
 * CanActivateSelectedEntry false and EntryId empty.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelRegistryActivationReadinessProjection
{
    [Display(Name = "Can Activate Selected Entry")]
    public bool CanActivateSelectedEntry { get; init; }

    [Display(Name = "Entry ID")]
    public string EntryId { get; init; } = string.Empty;

    [Display(Name = "Status Text")]
    public string StatusText { get; init; } = string.Empty;

    public static LocalModelRegistryActivationReadinessProjection Create(LocalModelRegistryEntry? entry)
    {
        if (entry is null)
        {
            return new LocalModelRegistryActivationReadinessProjection
            {
                StatusText = "Select a verified registry entry before activation."
            };
        }

        // The trimmed id is the value reported in EntryId. An empty result here means the raw id
        // was unusable.
        var entryId = FormatServiceEntryId(entry.EntryId);
        var trustEvidence = LocalModelRegistryEntryTrustEvidence.ForActivationSelection(entry);
        // A bad id and rejected evidence produce the same message, so callers cannot tell which
        // check failed.
        if (entryId.Length == 0 || !trustEvidence.IsAccepted)
        {
            return new LocalModelRegistryActivationReadinessProjection
            {
                StatusText = "Selected registry entry is not ready for activation. Review stored evidence before continuing."
            };
        }

        return new LocalModelRegistryActivationReadinessProjection
        {
            CanActivateSelectedEntry = true,
            EntryId = entryId,
            StatusText = "Selected registry entry is ready for activation. Runtime remains a separate evidence gate."
        };
    }

    private static string FormatServiceEntryId(string? value)
    {
        var text = value?.Trim() ?? string.Empty;
        return text.Length != 0 && !text.Contains("://", StringComparison.OrdinalIgnoreCase)
            ? text
            : string.Empty;
    }
}
