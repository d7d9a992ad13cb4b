/*
 * Decides whether a model file at a given path can run on the managed GGUF runtime and returns an
 * inspection record. Inspect checks the file extension, parses the file with GgufReader, then
 * checks the architecture metadata and byte order, stopping at the first check that fails. Files
 * that are not .gguf or that fail to parse come back accepted but marked not reviewed, so only
 * GGUF files that parse can be blocked.
 */
using SOLVELIA.LmRuntime.Gguf;

namespace GaldeVo.Connect.Infrastructure.Services;

internal sealed class LocalGgufRuntimeCompatibilityInspector
{
    /// <summary>
    /// Compared case-insensitively, so an architecture value of LLAMA also passes.
    /// </summary>
    private static readonly ISet<string> SupportedManagedArchitectures = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "llama"
    };

    public LocalGgufRuntimeCompatibilityInspection Inspect(string modelPath)
    {
        // Only the extension is checked here: model.GGUF counts as GGUF, while model.bin skips
        // parsing and is accepted unreviewed.
        if (!string.Equals(Path.GetExtension(modelPath), ".gguf", StringComparison.OrdinalIgnoreCase)) {
            return LocalGgufRuntimeCompatibilityInspection.NotGguf();
        }

        GgufParseResult parse = GgufReader.TryRead(modelPath, new GgufParseOptions());
        if (!parse.Succeeded || parse.Model is null) {
            return LocalGgufRuntimeCompatibilityInspection.NotReviewed();
        }

        // A missing key and a blank or whitespace-only value are both treated as absent metadata.
        if (!parse.Model.TryGetString("general.architecture", out string? architecture) ||
            string.IsNullOrWhiteSpace(architecture)) {
            return LocalGgufRuntimeCompatibilityInspection.Blocked(
                "GGUF runtime compatibility blocked: selected artifact is missing general.architecture metadata.");
        }

        if (!SupportedManagedArchitectures.Contains(architecture)) {
            return LocalGgufRuntimeCompatibilityInspection.Blocked(
                $"GGUF runtime compatibility blocked: architecture '{architecture}' is not supported by the managed GGUF runtime. Required For managed local generation: llama.");
        }

        if (parse.Model.ByteOrder != GgufByteOrder.LittleEndian) {
            return LocalGgufRuntimeCompatibilityInspection.Blocked(
                "GGUF runtime compatibility blocked: managed GGUF runtime requires little-endian GGUF storage. Required For managed local generation: little-endian GGUF.");
        }

        return LocalGgufRuntimeCompatibilityInspection.Accepted(architecture);
    }
}

internal sealed record LocalGgufRuntimeCompatibilityInspection(
    bool IsAccepted,
    bool WasReviewed,
    string Architecture,
    IReadOnlyList<string> Findings)
{
    public static LocalGgufRuntimeCompatibilityInspection Accepted(string architecture) =>
        new(IsAccepted: true, WasReviewed: true, Architecture: architecture, Findings: Array.Empty<string>());

    /// <summary>
    /// A blocked result always carries exactly one finding and an empty architecture.
    /// </summary>
    public static LocalGgufRuntimeCompatibilityInspection Blocked(string finding) =>
        new(IsAccepted: false, WasReviewed: true, Architecture: string.Empty, Findings: [finding]);

    public static LocalGgufRuntimeCompatibilityInspection NotGguf() =>
        new(IsAccepted: true, WasReviewed: false, Architecture: string.Empty, Findings: Array.Empty<string>());

    public static LocalGgufRuntimeCompatibilityInspection NotReviewed() =>
        new(IsAccepted: true, WasReviewed: false, Architecture: string.Empty, Findings: Array.Empty<string>());
}
