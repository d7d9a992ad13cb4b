namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Sidecars sit beside their artifact and carry its full file name, so "m.gguf" has
/// "m.gguf.license.json" and "m.gguf.inventory.json".
/// </summary>
internal static class LocalModelSidecarPaths
{
    public const string LicenseSuffix = ".license.json";
    public const string InventorySuffix = ".inventory.json";

    public static string GetLicenseSidecarPath(string artifactPath) => artifactPath + LicenseSuffix;

    public static string GetInventorySidecarPath(string artifactPath) => artifactPath + InventorySuffix;

    public static bool IsSidecarFileName(string fileName) =>
        fileName.EndsWith(LicenseSuffix, StringComparison.OrdinalIgnoreCase) ||
        fileName.EndsWith(InventorySuffix, StringComparison.OrdinalIgnoreCase);
}
