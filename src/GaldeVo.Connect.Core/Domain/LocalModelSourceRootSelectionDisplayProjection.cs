/*
 * Builds the display state for a chosen model source root from its validation result. An accepted
 * result keeps the trimmed path. Its status joins a prefix, a fixed runtime-disabled sentence and
 * the required-for statement. A rejected result leaves the path empty and shows findings text, or
 * a fixed blocked message when there are no findings.
 */
namespace GaldeVo.Connect.Core.Domain;

using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

public sealed record LocalModelSourceRootSelectionDisplayProjection
{
    /// <summary>
    /// Used when the caller's prefix is blank or contains "://".
    /// </summary>
    private const string DefaultAcceptedStatusPrefix = "Local model source root selected for read-only discovery.";

    [Display(Name = "Source Root Accepted")]
    public bool SourceRootAccepted { get; init; }

    [Display(Name = "Source Root Path")]
    public string SourceRootPath { get; init; } = string.Empty;

    [Display(Name = "Status Text")]
    public string StatusText { get; init; } = string.Empty;

    public static LocalModelSourceRootSelectionDisplayProjection Create(
        LocalModelSourceRootValidationResult validation,
        string acceptedStatusPrefix)
    {
        ArgumentNullException.ThrowIfNull(validation);

        if (validation.SourceRootAccepted)
        {
            return new LocalModelSourceRootSelectionDisplayProjection
            {
                SourceRootAccepted = true,
                SourceRootPath = validation.SourceRootPath?.Trim() ?? string.Empty,
                StatusText = FormatAcceptedStatus(acceptedStatusPrefix, validation.RequiredForStatement),
            };
        }

        // Rejected results leave SourceRootAccepted false and SourceRootPath empty, so only the
        // status carries information.
        var statusText = LocalModelFolderReviewDisplayProjection.CreateFindingsText(validation.Findings);

        return new LocalModelSourceRootSelectionDisplayProjection
        {
            StatusText = statusText.Length == 0
                ? "Local model source root selection was blocked before discovery."
                : statusText,
        };
    }

    private static string FormatAcceptedStatus(string acceptedStatusPrefix, string requiredForStatement)
    {
        var cleanPrefix = FormatDisplaySentence(
            acceptedStatusPrefix,
            DefaultAcceptedStatusPrefix);

        // Falls back to the default statement of a freshly constructed validation result, so a
        // blank or link-like statement never reaches the display.
        var cleanRequiredFor = FormatDisplaySentence(
            requiredForStatement,
            new LocalModelSourceRootValidationResult().RequiredForStatement);

        return cleanPrefix + " Runtime remains disabled. " + cleanRequiredFor;
    }

    private static string FormatDisplaySentence(string? value, string fallback)
    {
        var clean = value?.Trim() ?? string.Empty;

        if (clean.Length == 0 || clean.Contains("://", StringComparison.OrdinalIgnoreCase))
        {
            return fallback;
        }

        return clean;
    }
}
