/*
 * Decodes one greedy token for the same prompt from a reference model file and from each candidate
 * file. It then checks that every candidate picks the same token as the reference and produces
 * logits within tolerance of it. Execute loads, decodes and disposes each model before the next
 * one is opened. The per-candidate records and the reference result are gathered into one result,
 * which passes only if every candidate passes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace SOLVELIA.LmRuntime.Models.Llama;

public sealed class LlamaStorageParityCandidateResult
{
    [Display(Name = "Model Path")]
    public string ModelPath { get; init; } = string.Empty;

    [Display(Name = "Model Sha256")]
    public string ModelSha256 { get; init; } = string.Empty;

    [Display(Name = "Storage Summary")]
    public string StorageSummary { get; init; } = string.Empty;

    [Display(Name = "Token Matches")]
    public bool TokenMatches { get; init; }

    /// <summary>
    /// Both the chosen token and the logit comparison must agree for a candidate to pass.
    /// </summary>
    [Display(Name = "Passed")]
    public bool Passed => TokenMatches && LogitComparison.IsWithinTolerance;

    [Display(Name = "Logit Comparison")]
    public LlamaLogitComparison LogitComparison { get; init; } = new();

    [Display(Name = "One Token Result")]
    public LlamaMappedGreedyTokenResult OneTokenResult { get; init; } = new();
}

public sealed class LlamaStorageParityResult
{
    [Display(Name = "Prompt")]
    public string Prompt { get; init; } = string.Empty;

    [Display(Name = "Reference Result")]
    public LlamaMappedGreedyTokenResult ReferenceResult { get; init; } = new();

    [Display(Name = "Candidates")]
    public IReadOnlyList<LlamaStorageParityCandidateResult> Candidates { get; init; } =
        Array.Empty<LlamaStorageParityCandidateResult>();

    /// <summary>
    /// All returns true for an empty list, and Run never produces an empty list.
    /// </summary>
    [Display(Name = "Passed")]
    public bool Passed => Candidates.All(static candidate => candidate.Passed);
}

public sealed class LlamaStorageParityRunner
{
    public LlamaStorageParityResult Run(
        string referenceModelPath,
        IReadOnlyList<string> candidateModelPaths,
        string prompt,
        LlamaParityTolerance tolerance)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(referenceModelPath);
        ArgumentNullException.ThrowIfNull(candidateModelPaths);
        ArgumentNullException.ThrowIfNull(prompt);
        ArgumentNullException.ThrowIfNull(tolerance);
        tolerance.Validate();
        // Without this check, a run that compared nothing would report a pass.
        if (candidateModelPaths.Count == 0)
        {
            throw new ArgumentException(
                "At least one candidate model path is required.",
                nameof(candidateModelPaths));
        }

        // The reference is decoded once, and every candidate comparison below reuses its result.
        var reference = Execute(referenceModelPath, prompt);
        var candidates = new List<LlamaStorageParityCandidateResult>(candidateModelPaths.Count);
        foreach (var candidatePath in candidateModelPaths)
        {
            var result = Execute(candidatePath, prompt);
            // Compare throws when a candidate's logit count differs from the reference, which ends
            // the whole run instead of recording a failed candidate.
            candidates.Add(new LlamaStorageParityCandidateResult
            {
                ModelPath = result.ModelPath,
                ModelSha256 = result.ModelSha256 ?? string.Empty,
                StorageSummary = result.StorageSummary,
                TokenMatches = result.TokenId == reference.TokenId,
                LogitComparison = LlamaLogitComparator.Compare(
                    reference.Logits,
                    result.Logits,
                    tolerance),
                OneTokenResult = result
            });
        }

        return new LlamaStorageParityResult
        {
            Prompt = prompt,
            ReferenceResult = reference,
            Candidates = candidates
        };
    }

    /// <summary>
    /// Loads the file with SHA-256 hashing requested, opens a reference session and decodes one
    /// token with the same fixed options for every model. The session and the model are disposed in
    /// reverse order when the method returns.
    /// </summary>
    private static LlamaMappedGreedyTokenResult Execute(string path, string prompt)
    {
        using var model = new LlamaMappedModelLoader().Load(
            path,
            new LlamaMappedModelLoadOptions { ComputeModelSha256 = true });
        using var session = model.CreateReferenceSession();
        return session.DecodeOneGreedy(prompt, new LlamaOneTokenOptions
        {
            AddSpecialTokens = false,
            ParseSpecialTokens = false,
            ResetSession = true
        });
    }
}
