/*
 * Records for an account email browser setup plan, its launch result and the browser validator
 * workbench guide. The plan's WorkerPayload carries JsonIgnore, so serializing a plan leaves the
 * payload out while it remains on the object.
 */
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace GaldeVo.Connect.Core.Domain;

public sealed record AccountEmailBrowserSetupPlan(
    string Schema,
    string MailboxLabel,
    bool RequiresApproval,
    bool Ready,
    string RowStatus,
    string Detail,
    string NextStep,
    ChromeBrowserValidatorBootstrapPlan ChromeBootstrapPlan,
    DateTimeOffset GeneratedUtc,
    [property: JsonIgnore] JsonObject WorkerPayload);

public sealed record AccountEmailBrowserSetupLaunchResult(
    bool Launched,
    DateTimeOffset LaunchedUtc,
    string Detail);

public sealed record BrowserValidatorWorkbenchGuide(
    string Title,
    string Summary,
    string CurrentStatus,
    IReadOnlyList<string> SetupSteps,
    string BrowserPolicy,
    string WorkerPolicy,
    string ArtifactPolicy,
    DateTimeOffset GeneratedUtc);
