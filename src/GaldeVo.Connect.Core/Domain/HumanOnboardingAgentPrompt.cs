/*
 * Immutable record holding an onboarding agent prompt: its title, its prompt text, and the
 * acknowledgements a reader must confirm, each defaulting to empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record HumanOnboardingAgentPrompt
{
    [Display(Name = "Title")]
    public string Title { get; init; } = string.Empty;

    [Display(Name = "Prompt Text")]
    public string PromptText { get; init; } = string.Empty;

    [Display(Name = "Required Acknowledgements")]
    public IReadOnlyList<string> RequiredAcknowledgements { get; init; } = Array.Empty<string>();
}
