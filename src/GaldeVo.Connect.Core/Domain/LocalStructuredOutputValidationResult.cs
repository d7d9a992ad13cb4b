/*
 * Holds the result of checking structured output: a generation time, a validity flag, an error
 * list, and two hash strings for the output and the schema. Defaults keep Errors and both hash
 * strings non-null when they are not set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalStructuredOutputValidationResult
{
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Valid")]
    public bool Valid { get; init; }

    [Display(Name = "Errors")]
    public IReadOnlyList<string> Errors { get; init; } = Array.Empty<string>();

    [Display(Name = "Output SHA 256")]
    public string OutputSha256 { get; init; } = string.Empty;

    [Display(Name = "Schema SHA 256")]
    public string SchemaSha256 { get; init; } = string.Empty;
}
