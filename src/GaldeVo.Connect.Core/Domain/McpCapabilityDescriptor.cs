/*
 * Describes one capability with display labels for UI or validation metadata. The defaults make it
 * read-only with execution status "Disabled" until an initializer sets other values.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record McpCapabilityDescriptor
{
    [Display(Name = "Capability Name")]
    public string CapabilityName { get; init; } = string.Empty;

    [Display(Name = "Description")]
    public string Description { get; init; } = string.Empty;

    [Display(Name = "Is Read Only")]
    public bool IsReadOnly { get; init; } = true;

    [Display(Name = "Execution Status")]
    public string ExecutionStatus { get; init; } = "Disabled";
}
