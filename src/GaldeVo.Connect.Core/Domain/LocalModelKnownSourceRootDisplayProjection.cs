/*
 * Turns a known-root snapshot into a root count and one status sentence for display. Zero roots
 * gives a browse prompt, and any other count gives a loaded-count message. Any non-empty findings
 * text is appended after a space.
 */
namespace GaldeVo.Connect.Core.Domain;

using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;

public sealed record LocalModelKnownSourceRootDisplayProjection
{
    [Display(Name = "Root Count")]
    public int RootCount { get; init; }

    [Display(Name = "Status Text")]
    public string StatusText { get; init; } = string.Empty;

    public static LocalModelKnownSourceRootDisplayProjection Create(
        LocalModelKnownSourceRootSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        // Counts Roots with a null guard instead of reading snapshot.RootCount, which would throw
        // if Roots were initialised to null.
        var rootCount = snapshot.Roots?.Count ?? 0;

        var statusText = rootCount == 0
            ? "No existing known local model library roots were found. Browse to any ordinary local drive folder that contains downloaded models."
            : "Loaded " +
              rootCount.ToString(CultureInfo.InvariantCulture) +
              " known local model library root(s). Runtime remains disabled until a verified model is selected and runtime gates pass.";

        var findingsText = LocalModelFolderReviewDisplayProjection.CreateFindingsText(snapshot.Findings);

        // Empty findings text leaves the status unchanged, so no trailing space appears; two roots
        // with no findings yield only the "Loaded 2 ..." sentence.
        if (findingsText.Length > 0)
        {
            statusText += " " + findingsText;
        }

        return new LocalModelKnownSourceRootDisplayProjection
        {
            RootCount = rootCount,
            StatusText = statusText,
        };
    }
}
