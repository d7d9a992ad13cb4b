/*
 * Immutable download progress snapshot for one catalog entry file. Create normalizes its inputs:
 * it trims identifiers, turns null strings into empty strings and clamps byte counts to zero or
 * above. It also derives Percent from staged bytes, not downloaded bytes.
 */
#nullable enable

using System;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelDownloadProgressUpdate
{
    [Display(Name = "Catalog Entry ID")]
    public string CatalogEntryId { get; init; } = string.Empty;

    [Display(Name = "File Name")]
    public string FileName { get; init; } = string.Empty;

    [Display(Name = "Bytes Downloaded")]
    public long BytesDownloaded { get; init; }

    [Display(Name = "Bytes Staged")]
    public long BytesStaged { get; init; }

    [Display(Name = "Total Bytes")]
    public long TotalBytes { get; init; }

    [Display(Name = "Percent")]
    public double Percent { get; init; }

    [Display(Name = "State")]
    public LocalModelDownloadProgressState State { get; init; }

    [Display(Name = "Message")]
    public string Message { get; init; } = string.Empty;

    [Display(Name = "Terminal")]
    public bool IsTerminal { get; init; }

    public static LocalModelDownloadProgressUpdate Create(
        string catalogEntryId,
        string fileName,
        long bytesDownloaded,
        long bytesStaged,
        long totalBytes,
        LocalModelDownloadProgressState state,
        string message,
        bool isTerminal = false)
    {
        // Percent uses the raw staged count before clamping. For example, 50 of 200 gives 25, 300
        // of 200 clamps to 100, and a negative staged count clamps to 0. A total of zero or less
        // yields 0 and avoids dividing by zero.
        var percent = totalBytes > 0L
            ? Math.Clamp(bytesStaged * 100d / totalBytes, 0d, 100d)
            : 0d;

        return new LocalModelDownloadProgressUpdate
        {
            CatalogEntryId = catalogEntryId?.Trim() ?? string.Empty,
            FileName = fileName?.Trim() ?? string.Empty,
            BytesDownloaded = Math.Max(0L, bytesDownloaded),
            BytesStaged = Math.Max(0L, bytesStaged),
            TotalBytes = Math.Max(0L, totalBytes),
            Percent = percent,
            State = state,
            Message = message ?? string.Empty,
            IsTerminal = isTerminal
        };
    }
}
