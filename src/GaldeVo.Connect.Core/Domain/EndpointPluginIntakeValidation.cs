/*
 * Holds the result of an intake check, which by default is not accepted, "blocked", with no
 * findings.
 */
namespace GaldeVo.Connect.Core.Domain;

public sealed record EndpointPluginIntakeValidation
{
    public bool Accepted { get; init; }

    public string IntakeStatus { get; init; } = "blocked";

    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();
}
