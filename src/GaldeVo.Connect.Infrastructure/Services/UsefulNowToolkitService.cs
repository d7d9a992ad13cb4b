using System.Text.Json;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Redaction;
using GaldeVo.Connect.Infrastructure.Serialization;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// The personal-workspace toolkit: its folder layout, the local check of an endpoint plugin
/// manifest pasted by the user (under the same intake policy as installed manifests), and the
/// desktop release channels. Nothing is uploaded or probed.
/// </summary>
public sealed class UsefulNowToolkitService : IUsefulNowToolkitService
{
    public UsefulNowPersonalWorkspace GetPersonalWorkspace(DateTimeOffset generatedUtc) => new();

    public UsefulNowManifestValidationResult ValidateEndpointManifest(string manifestJson, DateTimeOffset generatedUtc)
    {
        EndpointPluginInstallManifest? manifest = null;
        // Only JsonException is caught, so malformed JSON reports the same error as missing or
        // blank input. Other exceptions from deserialization propagate.
        try
        {
            manifest = string.IsNullOrWhiteSpace(manifestJson)
                ? null
                : JsonSerializer.Deserialize(manifestJson, GaldeVoJsonContext.Default.EndpointPluginInstallManifest);
        }
        catch (JsonException)
        {
        }

        var errors = new List<string>();
        var redactionHits = new List<string>();
        if (manifest is null)
        {
            errors.Add("Manifest JSON is missing or is not an endpoint plugin install manifest.");
        }
        else
        {
            // Only the two catalog plugin ids get policy checks. Any other id is reported through
            // the finding built here.
            var intake = manifest.PluginId switch
            {
                EndpointPluginCatalogPolicy.DorteRioPluginId => EndpointPluginCatalogPolicy.ValidateDorteRioManifest(manifest),
                EndpointPluginCatalogPolicy.MemoryEndpointsPluginId => EndpointPluginCatalogPolicy.ValidateMemoryEndpointsManifest(manifest),
                _ => new EndpointPluginIntakeValidation { Findings = [$"pluginId '{manifest.PluginId}' is not a known endpoint plugin."] }
            };
            if (!intake.Accepted)
            {
                errors.AddRange(intake.Findings);
            }
        }

        // The secret scan runs on the raw text even when parsing failed, so one input can report
        // both a parse error and a secret error. One secret hit adds an entry to both lists, and
        // Valid requires an empty error list.
        if (SecretRedactor.ContainsRuntimeToken(manifestJson ?? string.Empty))
        {
            redactionHits.Add("Manifest JSON holds a token, key, password or connection secret.");
            errors.Add("Manifest contains secret-like text; remove it before validation.");
        }

        return new UsefulNowManifestValidationResult
        {
            Valid = errors.Count == 0,
            Errors = errors,
            RedactionHits = redactionHits,
            GeneratedUtc = generatedUtc
        };
    }

    /// <summary>
    /// The release date is simply the generation time passed in.
    /// </summary>
    public UsefulNowDesktopReleaseManifest GetDesktopReleaseManifest(DateTimeOffset generatedUtc) => new()
    {
        ReleaseDateUtc = generatedUtc,
        Channels =
        [
            new() { Channel = "local-build", Notes = "Built and run on this machine; local use needs no store approval." },
            new() { Channel = "microsoft-store", ApprovalRequired = true, Notes = "A store listing needs Microsoft approval and is not live." }
        ]
    };
}
