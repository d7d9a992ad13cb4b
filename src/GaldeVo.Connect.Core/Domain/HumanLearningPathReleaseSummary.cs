/*
 * Immutable record of release metadata, with the phase, desktop and website version strings and
 * release name defaulting to fixed text and labeled through Display attributes.
 */
using System.ComponentModel.DataAnnotations;
namespace GaldeVo.Connect.Core.Domain;
public sealed record HumanLearningPathReleaseSummary
{
[Display(Name="Release Phase")]public string ReleasePhase{get;init;}="Phase 2.38";
[Display(Name="Desktop Release Version")]public string DesktopReleaseVersion{get;init;}="0.2.34.0";
[Display(Name="Website Release Version")]public string WebsiteReleaseVersion{get;init;}="1.5.57";
[Display(Name="Release Name")]public string ReleaseName{get;init;}="Human Learning Path and Evidence Glossary Console";
/// <summary>
/// With no initializer this stays default(DateTimeOffset), the minimum value at zero offset, unless
/// set at init.
/// </summary>
[Display(Name="Generated UTC")]public DateTimeOffset GeneratedUtc{get;init;}
}
