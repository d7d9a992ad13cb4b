namespace SOLVELIA.LmRuntime.Acceleration;

/// <summary>
/// Current package-lane state for a native generation execution prototype.
/// </summary>
public sealed class NativeGenerationPackageState
{
    /// <summary>
    /// Gets or sets the package state label.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "State")]
    public string State { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets whether the native generation binary is included in this package lane.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Native Generation Binary Included")]
    public bool NativeGenerationBinaryIncluded { get; set; }

    /// <summary>
    /// Gets or sets whether the package-bound proof receipt is included.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Proof Receipt Included")]
    public bool ProofReceiptIncluded { get; set; }

    /// <summary>
    /// Gets or sets whether this package lane grants runtime execution authority.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Runtime Execution Authority Granted")]
    public bool RuntimeExecutionAuthorityGranted { get; set; }

    /// <summary>
    /// Gets or sets whether this package lane grants GaldeVo production adoption.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "GaldeVo Production Adoption Granted")]
    public bool GaldeVoProductionAdoptionGranted { get; set; }

    /// <summary>
    /// Creates the default contract-only package state: the native generation
    /// binary and proof receipt are not bundled and no authority is granted.
    /// </summary>
    /// <returns>The contract-only package state.</returns>
    public static NativeGenerationPackageState ContractOnly() => new()
    {
        State = "ContractOnly",
        NativeGenerationBinaryIncluded = false,
        ProofReceiptIncluded = false,
        RuntimeExecutionAuthorityGranted = false,
        GaldeVoProductionAdoptionGranted = false
    };
}
