/*
 * Checks that a JSON element is an object whose property names come only from a fixed set of seven
 * identity names, each appearing once. Create walks the properties in order, records every name,
 * and flags any unknown or repeated one. It then returns an immutable result with the flags and
 * one finding per failed rule. Non-object input returns early with only a single finding.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelRuntimeNativeGenerationArtifactIdentityContract
{
    /// <summary>
    /// Matched case-sensitively, so "PackageId" is not an identity field.
    /// </summary>
    private static readonly string[] IdentityFieldNames =
    [
        "schema",
        "packageId",
        "packageVersion",
        "packageSha256",
        "nativeBinaryFileName",
        "nativeBinarySha256",
        "runtimeLibraryIdentity"
    ];

    [Display(Name = "Is Accepted")]
    public bool IsAccepted { get; init; }

    [Display(Name = "Object Accepted")]
    public bool ObjectAccepted { get; init; }

    [Display(Name = "Only Identity Fields Present")]
    public bool OnlyIdentityFieldsPresent { get; init; }

    [Display(Name = "Identity Fields Unique")]
    public bool IdentityFieldsUnique { get; init; }

    [Display(Name = "Observed Field Names")]
    public IReadOnlyList<string> ObservedFieldNames { get; init; } = Array.Empty<string>();

    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = "Required For Native Generation Artifact Identity-Only Validation";

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    public static LocalModelRuntimeNativeGenerationArtifactIdentityContract Create(
        JsonElement root,
        string findingPrefix = "Runtime native generation execution evidence")
    {
        if (root.ValueKind != JsonValueKind.Object)
        {
            // IsAccepted keeps its default of false and ObservedFieldNames stays empty on this
            // path.
            return new LocalModelRuntimeNativeGenerationArtifactIdentityContract
            {
                ObjectAccepted = false,
                OnlyIdentityFieldsPresent = false,
                IdentityFieldsUnique = false,
                Findings = new[]
                {
                    $"{findingPrefix}: generation execution artifact must be a JSON object."
                }
            };
        }

        // Presence of fields is never checked, so an empty object is accepted.
        var findings = new List<string>();
        var observedFieldNames = new List<string>();
        var seenFieldNames = new HashSet<string>(StringComparer.Ordinal);
        var onlyIdentityFieldsPresent = true;
        var identityFieldsUnique = true;

        // Names are recorded in source order, repeats included; {"schema":1,"x":2,"schema":3}
        // yields [schema, x, schema], both flags false, two findings.
        foreach (var property in root.EnumerateObject())
        {
            observedFieldNames.Add(property.Name);

            if (!IsIdentityContractField(property.Name))
            {
                onlyIdentityFieldsPresent = false;
            }

            // HashSet.Add returns false on the second sighting of a name, which marks the object
            // as having duplicates.
            if (!seenFieldNames.Add(property.Name))
            {
                identityFieldsUnique = false;
            }
        }

        if (!onlyIdentityFieldsPresent)
        {
            findings.Add(
                $"{findingPrefix}: generation execution artifact must contain only identity contract fields.");
        }

        if (!identityFieldsUnique)
        {
            findings.Add(
                $"{findingPrefix}: generation execution artifact identity contract fields must not be duplicated.");
        }

        // Acceptance requires both rules; each failed rule added exactly one finding above.
        return new LocalModelRuntimeNativeGenerationArtifactIdentityContract
        {
            IsAccepted = onlyIdentityFieldsPresent && identityFieldsUnique,
            ObjectAccepted = true,
            OnlyIdentityFieldsPresent = onlyIdentityFieldsPresent,
            IdentityFieldsUnique = identityFieldsUnique,
            ObservedFieldNames = observedFieldNames,
            Findings = findings
        };
    }

    /// <summary>
    /// Linear scan with ordinal equality; Create calls this for every property name it sees.
    /// </summary>
    public static bool IsIdentityContractField(string fieldName) =>
        IdentityFieldNames.Any(name => string.Equals(name, fieldName, StringComparison.Ordinal));
}
