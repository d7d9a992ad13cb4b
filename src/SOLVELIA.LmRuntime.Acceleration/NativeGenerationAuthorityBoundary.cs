namespace SOLVELIA.LmRuntime.Acceleration;

/// <summary>
/// Authority boundary for a native generation package lane contract.
/// </summary>
public sealed class NativeGenerationAuthorityBoundary
{
    /// <summary>
    /// Gets or sets whether this contract grants model loading authority.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Loads Models")]
    public bool LoadsModels { get; set; }

    /// <summary>
    /// Gets or sets whether this contract grants prompt execution authority.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Executes Prompts")]
    public bool ExecutesPrompts { get; set; }

    /// <summary>
    /// Gets or sets whether this contract exposes prompt text.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Contains Prompt Text")]
    public bool ContainsPromptText { get; set; }

    /// <summary>
    /// Gets or sets whether this contract exposes generated text.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Contains Generated Text")]
    public bool ContainsGeneratedText { get; set; }

    /// <summary>
    /// Gets or sets whether this contract calls provider APIs.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Calls Provider APIs")]
    public bool CallsProviderApis { get; set; }

    /// <summary>
    /// Gets or sets whether this contract uses network access.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Uses Network")]
    public bool UsesNetwork { get; set; }

    /// <summary>
    /// Gets or sets whether this contract collects telemetry.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Collects Telemetry")]
    public bool CollectsTelemetry { get; set; }

    /// <summary>
    /// Gets or sets whether this contract dispatches commands.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Dispatches Commands")]
    public bool DispatchesCommands { get; set; }

    /// <summary>
    /// Gets or sets whether this contract grants GaldeVo policy authority.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Grants GaldeVo Policy Authority")]
    public bool GrantsGaldeVoPolicyAuthority { get; set; }

    /// <summary>
    /// Gets whether every authority grant is closed.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Is Closed")]
    public bool IsClosed =>
        !LoadsModels &&
        !ExecutesPrompts &&
        !ContainsPromptText &&
        !ContainsGeneratedText &&
        !CallsProviderApis &&
        !UsesNetwork &&
        !CollectsTelemetry &&
        !DispatchesCommands &&
        !GrantsGaldeVoPolicyAuthority;

    /// <summary>
    /// Creates a fully closed authority boundary.
    /// </summary>
    /// <returns>A closed authority boundary.</returns>
    public static NativeGenerationAuthorityBoundary Closed() => new();
}
