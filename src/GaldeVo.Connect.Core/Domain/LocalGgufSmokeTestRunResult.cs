/*
 * Immutable result of a local GGUF smoke-test run: a generation timestamp, one completed turn and
 * one cancellation turn, the evidence packet, current-run evidence and findings, each labelled for
 * display.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalGgufSmokeTestRunResult
{
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Completed Turn")]
    public LocalGgufSmokeTestRunTurnResult CompletedTurn { get; init; } = new();

    [Display(Name = "Cancellation Turn")]
    public LocalGgufSmokeTestRunTurnResult CancellationTurn { get; init; } = new();

    [Display(Name = "Evidence Packet")]
    public LocalGgufSmokeTestEvidencePacket Packet { get; init; } = new();

    [Display(Name = "Current Run Evidence")]
    public LocalGgufSmokeCurrentRunEvidence CurrentRunEvidence { get; init; } = new();

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();
}
