using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Future scope shape for command-adjacent requests. 
/// Not a shell command execution API.
/// </summary>
public sealed record CommandExecutionScope : LocalPermissionScope
{
    [Display(Name = "Scope Type")]
    [JsonIgnore]
    public override string ScopeType => "commandExecution";

    [Display(Name = "Load Session ID")]
    public string LoadSessionId { get; init; } = string.Empty;

    [Display(Name = "Wiki Root ID")]
    public string WikiRootId { get; init; } = string.Empty;

    [Display(Name = "Action ID")]
    public string ActionId { get; init; } = string.Empty;

    /// <summary>
    /// Empty by default; nothing in this record checks that it holds a SHA-256 hex digest.
    /// </summary>
    [Display(Name = "Gate Receipt SHA 256")]
    public string GateReceiptSha256 { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to true, so a deserialized request that omits this field still requires operator
    /// review.
    /// </summary>
    [Display(Name = "Operator Review Required")]
    public bool OperatorReviewRequired { get; init; } = true;

    /// <summary>
    /// Returns a metadata-only summary for future user review.
    /// Never triggers actual command execution.
    /// </summary>
    public override string ToScopeSummary() =>
        $"Command execution scoped request: load session {LoadSessionId}; wiki root {WikiRootId}; action {ActionId}";
}
