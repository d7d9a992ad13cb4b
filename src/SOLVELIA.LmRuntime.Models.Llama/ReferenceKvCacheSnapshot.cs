namespace SOLVELIA.LmRuntime.Models.Llama;

/// <summary>
/// A KV-cache snapshot holding the configuration fingerprint, the cache dimensions,
/// and the key and value data.
/// </summary>
public sealed class ReferenceKvCacheSnapshot
{
    /// <summary>
    /// This defaults to schema version 1 when the initializer does not set it.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Display(Name = "Schema Version")]
    public int SchemaVersion { get; init; } = 1;

    /// <summary>
    /// Expected to hold the fingerprint from ReferenceKvCacheFingerprint.Create, the lowercase hex
    /// hash of the configuration that determines the cache layout.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Display(Name = "Configuration Fingerprint")]
    public string ConfigurationFingerprint { get; init; } = string.Empty;

    [System.ComponentModel.DataAnnotations.Display(Name = "Layer Count")]
    public int LayerCount { get; init; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Context Length")]
    public int ContextLength { get; init; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Key Value Head Count")]
    public int KeyValueHeadCount { get; init; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Head Width")]
    public int HeadWidth { get; init; }

    /// <summary>
    /// Number of token positions actually filled. The remaining positions up to ContextLength are
    /// unused.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Display(Name = "Used Token Count")]
    public int UsedTokenCount { get; init; }

    /// <summary>
    /// Keys and Values are flat arrays, and their layout across layers, positions, heads and head
    /// width is determined by the cache code that fills them.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Display(Name = "Keys")]
    public IReadOnlyList<float> Keys { get; init; } = Array.Empty<float>();

    [System.ComponentModel.DataAnnotations.Display(Name = "Values")]
    public IReadOnlyList<float> Values { get; init; } = Array.Empty<float>();
}

/// <summary>
/// A metadata snapshot that identifies cache content by digest without exposing raw KV values.
/// </summary>
public sealed class ReferenceKvCacheDiagnosticSnapshot
{
    [System.ComponentModel.DataAnnotations.Display(Name = "Configuration Fingerprint")]
    public string ConfigurationFingerprint { get; init; } = string.Empty;

    [System.ComponentModel.DataAnnotations.Display(Name = "Used Token Count")]
    public int UsedTokenCount { get; init; }

    /// <summary>
    /// SHA-256 digest of the tensor content for verification without exposing values.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Display(Name = "Content Sha256")]
    public string ContentSha256 { get; init; } = string.Empty;
}
