/*
 * Sets up the built-in local chat profile for an app instance. If a built-in profile is already
 * registered, it tries to load that profile first. Otherwise, or if that load fails, it stages a
 * generated package, imports it and loads the imported profile. Every return wraps the underlying
 * result, keeping its outcome, replacing its message and prepending a setup finding. Private enums
 * classify registry repair reasons, manifest path failures, and gate and inspection states.
 */
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

public sealed partial class SolveliaMemoryPackageService : ISolveliaMemoryPackageService
{
    public async Task<SolveliaMemoryPackageOperationResult> SetupBuiltInLocalChatProfileAsync(
        DateTimeOffset generatedUtc,
        string? appInstanceId,
        CancellationToken cancellationToken = default)
    {
        // The timestamp is checked and the instance id resolved before the registry is read, so
        // every later load and import receives the same values.
        EnsureUtc(generatedUtc, nameof(generatedUtc));
        var resolvedAppInstanceId = ResolveAppInstanceId(appInstanceId);
        var registry = await LoadRegistryAsync(cancellationToken).ConfigureAwait(false);

        if (SelectBuiltInLocalChatProfile(registry) is { } existingProfile)
        {
            // A registered built-in profile is reused first; if its load does not report Success,
            // the method falls through and generates and imports a fresh package instead of
            // returning the failure.
            var loadResult = await LoadProfileAsync(
                    existingProfile.ProfileId,
                    generatedUtc,
                    string.Empty,
                    false,
                    resolvedAppInstanceId,
                    cancellationToken)
                .ConfigureAwait(false);

            if (loadResult.Outcome == SolveliaMemoryPackageOutcome.Success)
            {
                // The with expression keeps the load's outcome and other fields. The setup finding
                // goes first, ahead of the load's own findings.
                return loadResult with
                {
                    Message = "Local chat profile is loaded for this app instance. Enter can run after message, model, and memory readiness are ready.",
                    Findings = ["Built-in local chat profile was already imported and loaded through SOLVELIA gates.", .. loadResult.Findings],
                };
            }
        }

        // Staging is reached only when no built-in profile is registered or its load did not
        // succeed. The staged path goes straight to import with the same timestamp.
        var packagePath = await StageBuiltInLocalChatProfilePackageAsync(generatedUtc, cancellationToken)
            .ConfigureAwait(false);
        var importResult = await ImportPackageAsync(packagePath, generatedUtc, cancellationToken)
            .ConfigureAwait(false);

        // Both checks are needed: a result marked Success with no Profile has no ProfileId to
        // load, so it is treated as blocked.
        if (importResult.Outcome != SolveliaMemoryPackageOutcome.Success || importResult.Profile is null)
        {
            return importResult with
            {
                Message = $"Local chat profile setup was blocked during SOLVELIA import: {importResult.Message}",
                Findings = ["Built-in local chat profile package was generated but did not pass SOLVELIA import gates.", .. importResult.Findings],
            };
        }

        // The newly imported profile is loaded with the same empty string and false arguments as
        // the reuse path.
        var activationResult = await LoadProfileAsync(
                importResult.Profile.ProfileId,
                generatedUtc,
                string.Empty,
                false,
                resolvedAppInstanceId,
                cancellationToken)
            .ConfigureAwait(false);
        // Both branches keep the activation outcome. A failed load after a successful import is
        // reported as blocked at load, not at import.
        return activationResult.Outcome == SolveliaMemoryPackageOutcome.Success
            ? activationResult with
            {
                Message = "Local chat profile is ready. Enter can run after message, model, and memory readiness are ready.",
                Findings = ["Built-in local chat profile was generated, imported, and loaded through SOLVELIA gates.", .. activationResult.Findings],
            }
            : activationResult with
            {
                Message = $"Local chat profile setup imported memory but was blocked during load: {activationResult.Message}",
                Findings = ["Built-in local chat profile import succeeded before the load gate blocked setup.", .. activationResult.Findings],
            };
    }

    /// <summary>
    /// None is zero, so default(SolveliaLoadSessionRegistryRepairReason) means no repair reason.
    /// </summary>
    private enum SolveliaLoadSessionRegistryRepairReason
    {
        None = 0,
        UnsafeShape = 1,
        StaleMissingProfileEvidence = 2,
        StaleMissingRootEvidence = 3,
        StaleMismatchedRootPathEvidence = 4,
    }

    private enum SolveliaManifestPackagePathFailure
    {
        None = 0,
        UnsafeOrNonCanonical = 1,
        OutsideAcceptedRoot = 2,
    }

    /// <summary>
    /// Missing is zero, so an unset value of this type reads as Missing rather than Available.
    /// </summary>
    private enum SolveliaProfileFileOperationGateState
    {
        Missing = 0,
        NotAvailable = 1,
        Available = 2,
    }

    /// <summary>
    /// Missing is zero here too, and RepairRecovery is a fourth state beside Available.
    /// </summary>
    private enum SolveliaProfileRollbackRecoveryGateState
    {
        Missing = 0,
        NotRecoverable = 1,
        Available = 2,
        RepairRecovery = 3,
    }

    /// <summary>
    /// Accepted is zero, so default(SolveliaRegistryEntryInspectionState) reads as Accepted, not
    /// Unsafe or Stale.
    /// </summary>
    private enum SolveliaRegistryEntryInspectionState
    {
        Accepted = 0,
        Unsafe = 1,
        Stale = 2,
    }
}
