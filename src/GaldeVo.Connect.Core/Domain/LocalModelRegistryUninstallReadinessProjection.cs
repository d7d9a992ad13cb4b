/*
 * Checks whether a selected registry entry may be uninstalled and returns the answer with a status
 * message. This follows the activation check but consults no trust evidence. Create only requires
 * a selected entry whose id, once trimmed, is non-blank and has no "://". Only on success are
 * CanUninstallSelectedEntry true and EntryId set.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelRegistryUninstallReadinessProjection
{
    [Display(Name = "Can Uninstall Selected Entry")]
    public bool CanUninstallSelectedEntry { get; init; }

    [Display(Name = "Entry ID")]
    public string EntryId { get; init; } = string.Empty;

    [Display(Name = "Status Text")]
    public string StatusText { get; init; } = string.Empty;

    public static LocalModelRegistryUninstallReadinessProjection Create(LocalModelRegistryEntry? entry)
    {
        if (entry is null)
        {
            return new LocalModelRegistryUninstallReadinessProjection
            {
                StatusText = "Select a registry entry before uninstall."
            };
        }

        // The check is the same as in the activation projection. A null, blank or scheme-style id
        // becomes empty.
        var entryId = FormatServiceEntryId(entry.EntryId);
        if (entryId.Length == 0)
        {
            return new LocalModelRegistryUninstallReadinessProjection
            {
                StatusText = "Selected registry entry identity is not safe for uninstall."
            };
        }

        return new LocalModelRegistryUninstallReadinessProjection
        {
            CanUninstallSelectedEntry = true,
            EntryId = entryId,
            StatusText = "Selected registry entry is ready for uninstall. Content deletion remains separate garbage collection."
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
