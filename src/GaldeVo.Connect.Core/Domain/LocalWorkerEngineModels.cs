/*
 * Outcome enums for publishing a GGUF worker adapter package and for building and installing a
 * worker engine package. Blocked is 0 in each, so an unset outcome means blocked.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace GaldeVo.Connect.Core.Domain;

#pragma warning disable CS0618

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LocalGgufWorkerAdapterPackagePublishOutcome
{
    Blocked = 0,
    PreviewVerified = 1,
    Installed = 2,
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LocalWorkerEnginePackageBuildOutcome
{
    Blocked = 0,
    Built = 1,
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LocalWorkerEnginePackageInstallOutcome
{
    Blocked = 0,
    PreviewVerified = 1,
    Installed = 2,
}
#pragma warning restore CS0618
