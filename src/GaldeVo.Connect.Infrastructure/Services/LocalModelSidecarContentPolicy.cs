using System.Text.Json;
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// The content rules every license and inventory sidecar must meet, read from the intake
/// boundary's lists: an exact license id with local use allowed, an accepted format, a pinned
/// revision, a compatible hardware fit, a SHA-256, and no provider, credential, network, Python,
/// telemetry, command or conversion requirement. Findings use the caller's wording; label and
/// prefix name the sidecar in the shared findings.
/// </summary>
internal static class LocalModelSidecarContentPolicy
{
    private static readonly LocalModelIntakeBoundary Boundary = new();

    /// <summary>
    /// Returns the declared license id (empty when none), after adding any findings.
    /// </summary>
    public static string ValidateLicense(
        JsonElement root,
        ICollection<string> findings,
        LocalModelLicenseSidecarFindingText text,
        string label,
        string prefix)
    {
        var licenseId = LocalModelSidecarEvidence.ReadStringProperty(root, "licenseId", "license", "spdxId");
        if (licenseId.Length == 0)
        {
            findings.Add(text.MissingLicenseId);
        }
        else if (licenseId.Any(character => char.IsWhiteSpace(character) || character is '*' or '(' or ')' or ','))
        {
            findings.Add($"{prefix}{label} license id must be one exact identifier, not an expression, wildcard or prose.");
        }

        switch (LocalModelSidecarEvidence.ReadBooleanProperty(root, "localUseAllowed"))
        {
            case null:
                findings.Add(text.LocalUseNotDeclared);
                break;
            case false:
                findings.Add(text.LocalUseNotAllowed);
                break;
        }

        if (HasBlockedContent(root))
        {
            findings.Add($"{prefix}{label} declares a provider API, credential, or remote endpoint.");
        }

        return licenseId;
    }

    /// <summary>
    /// Returns the fields the sidecar declares, after adding any findings; a field it leaves out
    /// reads as empty or zero.
    /// </summary>
    public static LocalModelInventorySidecarDocument ValidateInventory(
        JsonElement root,
        LocalModelArtifactFormat expectedFormat,
        ICollection<string> findings,
        LocalModelInventorySidecarFindingText text,
        string label,
        string prefix)
    {
        var inventory = Read(root);
        var format = LocalModelSidecarEvidence.NormalizeSidecarToken(inventory.Format);
        if (format.Length == 0)
        {
            findings.Add(text.MissingFormat);
        }
        else if (!Boundary.AllowedInventoryFormats.Contains(format, StringComparer.OrdinalIgnoreCase))
        {
            findings.Add(text.UnsupportedFormat(inventory.Format));
        }
        else if (ToArtifactFormat(format) != expectedFormat)
        {
            findings.Add(text.FormatMismatch);
        }

        if (!LocalModelRuntimeEvidenceReceipt.IsSha256(inventory.Sha256))
        {
            findings.Add($"{prefix}{label} must declare the artifact SHA-256 as a 64-character hex digest.");
        }

        if (inventory.Revision.Length == 0)
        {
            findings.Add(text.MissingRevision);
        }

        if (LocalModelSidecarEvidence.NormalizeSidecarToken(inventory.HardwareFit) != LocalModelHardwareFitService.CompatibleStatus)
        {
            findings.Add(text.IncompatibleHardwareFit);
        }

        if (HasBlockedContent(root))
        {
            findings.Add(text.BlockedRequirement);
        }

        if (Boundary.BlockedSidecarSourceTypes.Contains(LocalModelSidecarEvidence.NormalizeSidecarToken(inventory.SourceType), StringComparer.OrdinalIgnoreCase))
        {
            findings.Add(text.BlockedSourceType(inventory.SourceType));
        }

        return inventory;
    }

    public static LocalModelArtifactFormat ToArtifactFormat(string format) =>
        LocalModelSidecarEvidence.NormalizeSidecarToken(format) switch
        {
            "gguf" => LocalModelArtifactFormat.Gguf,
            "onnx" => LocalModelArtifactFormat.Onnx,
            "safetensors" => LocalModelArtifactFormat.Safetensors,
            _ => LocalModelArtifactFormat.Unknown
        };

    private static LocalModelInventorySidecarDocument Read(JsonElement root) => new()
    {
        Sha256 = LocalModelSidecarEvidence.ReadStringProperty(root, "sha256", "sha256Digest"),
        Revision = LocalModelSidecarEvidence.ReadStringProperty(root, "revision"),
        HardwareFit = LocalModelSidecarEvidence.ReadStringProperty(root, "hardwareFit"),
        RequiredCpuThreads = (int)LocalModelSidecarEvidence.ReadInt64Property(root, "requiredCpuThreads"),
        RequiredMemoryBytes = LocalModelSidecarEvidence.ReadInt64Property(root, "requiredMemoryBytes"),
        RequiredDiskBytes = LocalModelSidecarEvidence.ReadInt64Property(root, "requiredDiskBytes"),
        RequiredGpuMemoryBytes = LocalModelSidecarEvidence.ReadInt64Property(root, "requiredGpuMemoryBytes"),
        LocalCpuThreads = (int)LocalModelSidecarEvidence.ReadInt64Property(root, "localCpuThreads"),
        LocalAvailableMemoryBytes = LocalModelSidecarEvidence.ReadInt64Property(root, "localAvailableMemoryBytes"),
        LocalAvailableDiskBytes = LocalModelSidecarEvidence.ReadInt64Property(root, "localAvailableDiskBytes"),
        LocalGpuMemoryBytes = LocalModelSidecarEvidence.ReadInt64Property(root, "localGpuMemoryBytes"),
        HardwareProfileSource = LocalModelSidecarEvidence.ReadStringProperty(root, "hardwareProfileSource"),
        Format = LocalModelSidecarEvidence.ReadStringProperty(root, "format"),
        SourceType = LocalModelSidecarEvidence.ReadStringProperty(root, "sourceType"),
        SizeBytes = LocalModelSidecarEvidence.ReadInt64Property(root, "sizeBytes")
    };

    /// <summary>
    /// A blocked property counts unless its value is false, null or empty; a provider marker counts
    /// anywhere in a string value. Nested objects and arrays are searched too.
    /// </summary>
    private static bool HasBlockedContent(JsonElement element) => element.ValueKind switch
    {
        JsonValueKind.Object => element.EnumerateObject().Any(property =>
            (Boundary.BlockedSidecarPropertyNames.Contains(property.Name, StringComparer.OrdinalIgnoreCase) &&
             property.Value.ValueKind is not (JsonValueKind.False or JsonValueKind.Null) &&
             !(property.Value.ValueKind == JsonValueKind.String && string.IsNullOrWhiteSpace(property.Value.GetString()))) ||
            HasBlockedContent(property.Value)),
        JsonValueKind.Array => element.EnumerateArray().Any(HasBlockedContent),
        JsonValueKind.String => Boundary.BlockedProviderMarkers.Any(marker =>
            element.GetString()!.Contains(marker, StringComparison.OrdinalIgnoreCase)),
        _ => false
    };
}
