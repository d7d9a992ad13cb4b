/*
 * Immutable record holding one guide's release summary, purpose text and lists of evidence inputs,
 * regression labels, plan steps, runner endpoints and non-claims, each given a display label by
 * its Display attribute. Unset members default to a new summary, an empty string or empty arrays
 * instead of null.
 */
using System.ComponentModel.DataAnnotations;
namespace GaldeVo.Connect.Core.Domain;
public sealed record HumanFixItPlannerGuide
{
/// <summary>
/// Each guide gets its own new summary object unless one is supplied at initialization.
/// </summary>
[Display(Name="Release Summary")]public HumanFixItPlannerReleaseSummary ReleaseSummary{get;init;}=new();
[Display(Name="Plain Language Purpose")]public string PlainLanguagePurpose{get;init;}=string.Empty;
/// <summary>
/// Array.Empty returns a shared zero-length array, so these list defaults allocate nothing per
/// instance.
/// </summary>
[Display(Name="Evidence Inputs")]public IReadOnlyList<HumanFixItEvidenceInput> EvidenceInputs{get;init;}=Array.Empty<HumanFixItEvidenceInput>();
[Display(Name="Regression Labels")]public IReadOnlyList<HumanFixItRegressionLabel> RegressionLabels{get;init;}=Array.Empty<HumanFixItRegressionLabel>();
[Display(Name="Fix It Steps")]public IReadOnlyList<HumanFixItPlanStep> FixItSteps{get;init;}=Array.Empty<HumanFixItPlanStep>();
[Display(Name="Runner Endpoints")]public IReadOnlyList<HumanFixItRunnerEndpoint> RunnerEndpoints{get;init;}=Array.Empty<HumanFixItRunnerEndpoint>();
[Display(Name="Non Claims")]public IReadOnlyList<string> NonClaims{get;init;}=Array.Empty<string>();
}
