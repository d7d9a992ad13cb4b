namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// A profile file path that passed the canonical package-path check and sits inside its profile
/// folder. WriteBlocked holds for protected anchors and for the package manifest, which only
/// profile operations change.
/// </summary>
internal sealed record SolveliaResolvedProfileFilePath(
    string NormalizedPath,
    string FilePath,
    string Extension,
    bool ExtensionAllowed,
    bool ProtectedAnchor,
    bool WriteBlocked);
