/*
 * Describes a GPU backend that is never available. The constructor checks its identity text and
 * fills one capabilities object: GPU and native flags are set to true, CPU-only is false, and the
 * native asset state is "not-loaded". It then copies in the non-blank runtime identifiers and
 * diagnostics, adds seven readiness requirements worded from the API name, and adds any package
 * lanes it was given. ProbeAsync loads nothing. It returns IsAvailable false with that same
 * capabilities object and with diagnostics built from the stored data. Subclasses supply every
 * value through the protected constructor and may override ProbeAsync.
 */
namespace SOLVELIA.LmRuntime.Acceleration;

using System.Runtime.InteropServices;

/// <summary>
/// Provides the shared unavailable probe shape for diagnostic backend contracts.
/// </summary>
public abstract class DiagnosticRuntimeBackend : IRuntimeBackend
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DiagnosticRuntimeBackend"/> class.
    /// </summary>
    /// <param name="backendId">Stable backend identifier.</param>
    /// <param name="kind">Backend kind.</param>
    /// <param name="displayName">Operator-visible backend name.</param>
    /// <param name="executionTarget">Backend API name.</param>
    /// <param name="supportedRuntimeIdentifiers">Runtime identifiers that may include native assets.</param>
    /// <param name="diagnostics">Static package diagnostics.</param>
    /// <param name="nativeGenerationPackageLanes">Optional native generation package-lane contracts.</param>
    protected DiagnosticRuntimeBackend(
        string backendId,
        RuntimeBackendKind kind,
        string displayName,
        string executionTarget,
        IEnumerable<string> supportedRuntimeIdentifiers,
        IEnumerable<string> diagnostics,
        IEnumerable<NativeGenerationPackageLaneContract>? nativeGenerationPackageLanes = null)
    {
        // RequiredText returns the value unchanged and does not trim it, so " abc " keeps its
        // spaces.
        Id = RequiredText(backendId, nameof(backendId));
        Kind = kind;
        DisplayName = RequiredText(displayName, nameof(displayName));
        // The API name is checked before the capabilities are built because it feeds both
        // BackendApiName and the readiness requirement texts.
        var normalizedBackendApiName = RequiredText(executionTarget, nameof(executionTarget));
        // These null checks run after the text checks, so a bad identifier or name is reported
        // before a null list.
        ArgumentNullException.ThrowIfNull(supportedRuntimeIdentifiers);
        ArgumentNullException.ThrowIfNull(diagnostics);
        Capabilities = new RuntimeBackendCapabilities
        {
            UsesGpuAcceleration = true,
            UsesNativeInference = true,
            SupportsCpuOnlyExecution = false,
            SupportsGpuExecution = true,
            SupportsGguf = true,
            SupportsLlama = true,
            SupportsStreaming = true,
            SupportsDeviceSelection = true,
            SupportsMemoryQuery = true,
            BackendApiName = normalizedBackendApiName,
            NativeAssetState = "not-loaded"
        };
        // Blank entries are dropped without error and duplicates are kept. For example,
        // ["win-x64", "", " "] stores only "win-x64".
        Capabilities.RuntimeIdentifiers.AddRange(supportedRuntimeIdentifiers.Where(value => !string.IsNullOrWhiteSpace(value)));
        Capabilities.Diagnostics.AddRange(diagnostics.Where(value => !string.IsNullOrWhiteSpace(value)));
        // Always adds seven entries, and the first three of them embed the API name.
        Capabilities.NativeGenerationReadinessRequirements.AddRange(CreateNativeGenerationReadinessRequirements(normalizedBackendApiName));
        if (nativeGenerationPackageLanes is not null)
        {
            // Lanes are added as given, with no check for null elements or duplicates. A null
            // argument leaves the list empty.
            Capabilities.NativeGenerationPackageLanes.AddRange(nativeGenerationPackageLanes);
        }
    }

    /// <summary>
    /// Gets the stable backend identifier.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Backend ID")]
    public string Id { get; }

    /// <summary>
    /// Gets the backend kind.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Backend Kind")]
    public RuntimeBackendKind Kind { get; }

    /// <summary>
    /// Gets the operator-visible backend name.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Display Name")]
    public string DisplayName { get; }

    /// <summary>
    /// Gets the static backend capabilities.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Capabilities")]
    public RuntimeBackendCapabilities Capabilities { get; }

    /// <summary>
    /// Returns an unavailable diagnostic result without loading backend libraries.
    /// </summary>
    /// <param name="options">Selection options.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>An unavailable diagnostic result.</returns>
    public virtual ValueTask<RuntimeBackendProbeResult> ProbeAsync(
        RuntimeBackendOptions options,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(options);
        cancellationToken.ThrowIfCancellationRequested();

        // The result holds a reference to the backend's own Capabilities object, not a copy.
        // Changes made through a probe result are therefore seen by the backend and by every later
        // probe.
        var result = new RuntimeBackendProbeResult
        {
            BackendId = Id,
            BackendKind = Kind,
            IsAvailable = false,
            Capabilities = Capabilities
        };
        // The diagnostics go in a fixed order: the current runtime identifier, two fixed notices,
        // one line per lane, and then the static diagnostics.
        result.Diagnostics.Add($"Current runtime identifier: {RuntimeInformation.RuntimeIdentifier}.");
        result.Diagnostics.Add($"{Capabilities.BackendApiName} native assets, runtime libraries, and device proof were not provided to this diagnostic package.");
        result.Diagnostics.Add($"No {Capabilities.BackendApiName} execution was selected; compatibility required for systems without GPUs must be reported separately by the selector when selected.");
        foreach (var lane in Capabilities.NativeGenerationPackageLanes)
        {
            // For a lane made by CreateContractOnly this line reports state ContractOnly and
            // package lane ready False.
            result.Diagnostics.Add($"{lane.PackageId} native generation package lane state: {lane.CurrentPackageState.State}; package lane ready: {lane.IsPackageLaneReady}.");
        }
        result.Diagnostics.AddRange(Capabilities.Diagnostics);

        // The result completes synchronously, and cancellation is checked only once, at entry.
        return ValueTask.FromResult(result);
    }

    private static string RequiredText(string value, string parameterName)
    {
        // A null value throws ArgumentNullException, while an empty or whitespace-only value
        // throws ArgumentException naming the parameter.
        ArgumentNullException.ThrowIfNull(value);
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new ArgumentException("A non-empty value is required.", parameterName);
        }

        return value;
    }

    /// <summary>
    /// Builds a new list on each call. Package-lane requirements come before session-lane
    /// requirements.
    /// </summary>
    private static IReadOnlyList<string> CreateNativeGenerationReadinessRequirements(string apiName) =>
    [
        $"Required For Native Generation Package Lane: reviewed {apiName} RID-native generation binary candidate.",
        $"Required For Native Generation Package Lane: package-bound {apiName} native generation proof receipt.",
        $"Required For Native Generation Session Lane: successful {apiName} backend probe with runtime libraries, driver, and device identity.",
        "Required For Native Generation Session Lane: model SHA-256 and byte count reverified before load.",
        "Required For Native Generation Session Lane: ordered emitted-token observations.",
        "Required For Native Generation Session Lane: completed-token comparison between emitted token IDs and read-only final result.",
        "Required For Native Generation Session Lane: runtime device-use evidence proving actual accelerator execution."
    ];
}
