/*
 * Immutable display row for a local model picker. It links a catalog entry ID and a registry entry
 * ID, and holds title, description, status text and download progress. It also has two action
 * slots, each with a label, a kind and an enabled flag. Every string defaults to empty, so
 * bindings never see null text.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelPickerRow
{
    [Display(Name = "Row ID")]
    public string RowId { get; init; } = string.Empty;

    [Display(Name = "Catalog Entry ID")]
    public string CatalogEntryId { get; init; } = string.Empty;

    [Display(Name = "Registry Entry ID")]
    public string RegistryEntryId { get; init; } = string.Empty;

    /// <summary>
    /// Unless set, this has the enum's zero value, as do both action kinds.
    /// </summary>
    [Display(Name = "Source")]
    public LocalModelPickerRowSource Source { get; init; }

    [Display(Name = "Title")]
    public string Title { get; init; } = string.Empty;

    [Display(Name = "Description")]
    public string Description { get; init; } = string.Empty;

    [Display(Name = "Status Text")]
    public string StatusText { get; init; } = string.Empty;

    /// <summary>
    /// ShowProgress is a separate flag, so a percent value alone does not make the progress display
    /// appear.
    /// </summary>
    [Display(Name = "Download Percent")]
    public double DownloadPercent { get; init; }

    [Display(Name = "Progress Text")]
    public string ProgressText { get; init; } = string.Empty;

    [Display(Name = "Show Progress")]
    public bool ShowProgress { get; init; }

    [Display(Name = "Primary Action Label")]
    public string PrimaryActionLabel { get; init; } = string.Empty;

    [Display(Name = "Primary Action Kind")]
    public LocalModelPickerActionKind PrimaryActionKind { get; init; }

    [Display(Name = "Primary Action Enabled")]
    public bool PrimaryActionEnabled { get; init; }

    [Display(Name = "Secondary Action Label")]
    public string SecondaryActionLabel { get; init; } = string.Empty;

    /// <summary>
    /// The secondary slot mirrors the primary one and has its own independent enabled flag.
    /// </summary>
    [Display(Name = "Secondary Action Kind")]
    public LocalModelPickerActionKind SecondaryActionKind { get; init; }

    [Display(Name = "Secondary Action Enabled")]
    public bool SecondaryActionEnabled { get; init; }
}
