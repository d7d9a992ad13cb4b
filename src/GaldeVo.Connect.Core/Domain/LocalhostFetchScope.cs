using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Future scope shape for mocked localhost fetch requests. 
/// Not a localhost fetch API, browser bridge, UI/software action, shell command, or receipt implementation.
/// </summary>
public sealed record LocalhostFetchScope : LocalPermissionScope
{
    /// <summary>
    /// JsonIgnore keeps this computed discriminator out of the serialized payload, so it is never
    /// read back from input and always reports "localhostFetch".
    /// </summary>
    [Display(Name = "Scope Type")]
    [JsonIgnore]
    public override string ScopeType => "localhostFetch";

    [Display(Name = "Host")]
    public string Host { get; init; } = "localhost";

    /// <summary>
    /// Defaults to 0 when unset, which the summary renders as "localhost:0/".
    /// </summary>
    [Display(Name = "Port")]
    public int Port { get; init; }

    /// <summary>
    /// Appended directly after the port, so it should start with "/"; "api" would render as
    /// "localhost:8080api".
    /// </summary>
    [Display(Name = "Path")]
    public string Path { get; init; } = "/";

    /// <summary>
    /// Returns a metadata-only summary for future user review.
    /// Never triggers actual fetch execution.
    /// </summary>
    public override string ToScopeSummary() =>
        $"Localhost fetch mocked scope: {Host}:{Port}{Path}";
}
