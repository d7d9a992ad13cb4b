/*
 * Defines permission scopes as a polymorphic record hierarchy serialized by System.Text.Json,
 * where the scopeType discriminator picks the concrete record and each record supplies its own
 * summary text.
 */
namespace GaldeVo.Connect.Core.Domain;

using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

/// <summary>
/// Typed permission scope requested by a consuming app.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "scopeType")]
[JsonDerivedType(typeof(FolderReadScope), "folderRead")]
[JsonDerivedType(typeof(LocalhostFetchScope), "localhostFetch")]
[JsonDerivedType(typeof(CommandExecutionScope), "commandExecution")]
[JsonDerivedType(typeof(RemoteDesktopActionScope), "remoteDesktopAction")]
public abstract record LocalPermissionScope
{
    /// <summary>
    /// Ignored in JSON so the written scopeType comes only from the discriminator attribute.
    /// </summary>
    [Display(Name = "Scope Type")]
    [JsonIgnore]
    public abstract string ScopeType { get; }

    public abstract string ToScopeSummary();
}

public sealed record FolderReadScope : LocalPermissionScope
{
    [Display(Name = "Scope Type")]
    [JsonIgnore]
    public override string ScopeType => "folderRead";

    [Display(Name = "Folder Path")]
    public string FolderPath { get; init; } = string.Empty;

    public override string ToScopeSummary()
    {
        // An empty FolderPath, the default, yields the prefix with nothing after it.
        return $"Folder read mocked scope: {this.FolderPath}";
    }
}
