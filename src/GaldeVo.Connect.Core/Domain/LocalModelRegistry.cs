/*
 * Two immutable records describe a stored local model registry. The document holds a schema
 * version, an update time, two permission flags, the active entry id, the activation history and
 * the entries. Each activation record names the entry, its SHA-256 and the time and reason it was
 * activated. Defaults keep the strings non-null and the lists empty, so a document built without
 * setting them needs no null checks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelActivationRecord
{
    [Display(Name = "Entry ID")]
    public string EntryId { get; init; } = string.Empty;

    [Display(Name = "Name")]
    public string Name { get; init; } = string.Empty;

    [Display(Name = "SHA 256")]
    public string Sha256 { get; init; } = string.Empty;

    [Display(Name = "Activated UTC")]
    public DateTimeOffset ActivatedUtc { get; init; }

    [Display(Name = "Reason")]
    public string Reason { get; init; } = string.Empty;
}

public sealed record LocalModelRegistryDocument
{
    [Display(Name = "Schema Version")]
    public string SchemaVersion { get; init; } = "galdevo.local-model-registry.v1";

    [Display(Name = "Updated UTC")]
    public DateTimeOffset UpdatedUtc { get; init; }

    [Display(Name = "Activation Allowed")]
    public bool ActivationAllowed { get; init; }

    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    [Display(Name = "Active Entry ID")]
    public string ActiveEntryId { get; init; } = string.Empty;

    [Display(Name = "Activation History")]
    public IReadOnlyList<LocalModelActivationRecord> ActivationHistory { get; init; } =
        Array.Empty<LocalModelActivationRecord>();

    [Display(Name = "Entries")]
    public IReadOnlyList<LocalModelRegistryEntry> Entries { get; init; } =
        Array.Empty<LocalModelRegistryEntry>();
}
