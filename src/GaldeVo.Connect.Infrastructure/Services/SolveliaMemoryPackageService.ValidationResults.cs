/*
 * Defines the immutable result records that the package service's validation steps return. Each
 * outcome record pairs an accepted or succeeded flag with a list of findings, and its static
 * factories fix that flag so callers never set it by hand.
 */
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

public sealed partial class SolveliaMemoryPackageService : ISolveliaMemoryPackageService
{
    /// <summary>
    /// Pairs the validity of a manifest file-size value with that value as a long.
    /// </summary>
    private sealed record ManifestFileSizeValidation(bool IsValid, long Value);

    private sealed record ValidatedPackageEntry(string Path, long UncompressedBytes);

    private sealed record PackageValidationResult(
        bool IsAccepted,
        IReadOnlyList<ValidatedPackageEntry> Entries,
        long UncompressedBytes,
        IReadOnlyList<string> Findings)
    {
        /// <summary>
        /// A blocked result carries no entries and a zero byte total, so only the findings describe
        /// why it was rejected.
        /// </summary>
        public static PackageValidationResult Blocked(IReadOnlyList<string> findings)
        {
            return new PackageValidationResult(false, Array.Empty<ValidatedPackageEntry>(), 0L, findings);
        }
    }

    /// <summary>
    /// Success and Blocked differ only in the flag; both keep the findings, so a successful export
    /// can still report findings.
    /// </summary>
    private sealed record SolveliaExportPackageValidationResult(bool Succeeded, IReadOnlyList<string> Findings)
    {
        public static SolveliaExportPackageValidationResult Success(IReadOnlyList<string> findings)
        {
            return new SolveliaExportPackageValidationResult(true, findings);
        }

        public static SolveliaExportPackageValidationResult Blocked(IReadOnlyList<string> findings)
        {
            return new SolveliaExportPackageValidationResult(false, findings);
        }
    }

    /// <summary>
    /// Passed and Blocked follow the same pattern, setting only IsAccepted.
    /// </summary>
    private sealed record SolveliaProfileManifestLoadSafetyResult(bool IsAccepted, IReadOnlyList<string> Findings)
    {
        public static SolveliaProfileManifestLoadSafetyResult Passed(IReadOnlyList<string> findings)
        {
            return new SolveliaProfileManifestLoadSafetyResult(true, findings);
        }

        public static SolveliaProfileManifestLoadSafetyResult Blocked(IReadOnlyList<string> findings)
        {
            return new SolveliaProfileManifestLoadSafetyResult(false, findings);
        }
    }
}
