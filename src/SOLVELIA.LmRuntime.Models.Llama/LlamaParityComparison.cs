/*
 * Compares a reference logit vector with a candidate one element by element under a combined
 * absolute and relative tolerance. It reports the maximum and mean absolute error and the first
 * element that fails. LlamaParityTolerance holds the limits, and Compare validates it before
 * looping. The outcome is returned as an immutable LlamaLogitComparison.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Models.Llama;

public sealed class LlamaParityTolerance
{
    [Display(Name = "Absolute Tolerance")]
    public float AbsoluteTolerance { get; init; } = 1e-5f;

    [Display(Name = "Relative Tolerance")]
    public float RelativeTolerance { get; init; } = 1e-5f;

    /// <summary>
    /// Rejects negative, NaN or infinite limits. Zero is accepted; when both limits are zero, only
    /// exactly equal values pass.
    /// </summary>
    public void Validate()
    {
        if (AbsoluteTolerance < 0.0f || !float.IsFinite(AbsoluteTolerance))
        {
            throw new ArgumentOutOfRangeException(nameof(AbsoluteTolerance));
        }

        if (RelativeTolerance < 0.0f || !float.IsFinite(RelativeTolerance))
        {
            throw new ArgumentOutOfRangeException(nameof(RelativeTolerance));
        }
    }
}

/// <summary>
/// The three FirstFailing fields are null exactly when IsWithinTolerance is true.
/// </summary>
public sealed class LlamaLogitComparison
{
    [Display(Name = "Is Within Tolerance")]
    public bool IsWithinTolerance { get; init; }

    [Display(Name = "Maximum Absolute Error")]
    public float MaximumAbsoluteError { get; init; }

    [Display(Name = "Mean Absolute Error")]
    public float MeanAbsoluteError { get; init; }

    [Display(Name = "First Failing Index")]
    public int? FirstFailingIndex { get; init; }

    [Display(Name = "First Failing Reference Value")]
    public float? FirstFailingReferenceValue { get; init; }

    [Display(Name = "First Failing Candidate Value")]
    public float? FirstFailingCandidateValue { get; init; }
}

public static class LlamaLogitComparator
{
    public static LlamaLogitComparison Compare(
        IReadOnlyList<float> reference,
        IReadOnlyList<float> candidate,
        LlamaParityTolerance tolerance)
    {
        ArgumentNullException.ThrowIfNull(reference);
        ArgumentNullException.ThrowIfNull(candidate);
        ArgumentNullException.ThrowIfNull(tolerance);
        tolerance.Validate();
        // Lengths must match exactly. Two empty vectors are accepted and give a passing result
        // with zero errors.
        if (reference.Count != candidate.Count)
        {
            throw new ArgumentException(
                $"Logit vector lengths differ: reference={reference.Count}, candidate={candidate.Count}.",
                nameof(candidate));
        }

        var maximumAbsoluteError = 0.0f;
        // The sum is a double, so adding many small float errors over a long vocabulary keeps more
        // precision before the mean is taken.
        var absoluteSum = 0.0;
        int? firstFailingIndex = null;
        float? firstFailingReference = null;
        float? firstFailingCandidate = null;

        for (var index = 0; index < reference.Count; index++)
        {
            var referenceValue = reference[index];
            var candidateValue = candidate[index];
            var absoluteError = MathF.Abs(referenceValue - candidateValue);
            maximumAbsoluteError = MathF.Max(maximumAbsoluteError, absoluteError);
            absoluteSum += absoluteError;

            // The relative bound scales with the larger magnitude of the two values, and the
            // allowed error is the looser of the two bounds. For example, with both limits at 1e-5
            // and values 100 and 100.0005, the relative bound is about 1e-3, so the 5e-4 error
            // passes even though it exceeds the absolute limit.
            var relativeTolerance = tolerance.RelativeTolerance *
                MathF.Max(MathF.Abs(referenceValue), MathF.Abs(candidateValue));
            var allowedError = MathF.Max(tolerance.AbsoluteTolerance, relativeTolerance);
            // Non-finite values fail on their own. A NaN error compares false with `>`, so it
            // would otherwise count as a pass.
            if (!float.IsFinite(referenceValue) ||
                !float.IsFinite(candidateValue) ||
                absoluteError > allowedError)
            {
                // Only the first failure is kept, but the loop continues so that the maximum and
                // the mean cover every element.
                if (!firstFailingIndex.HasValue)
                {
                    firstFailingIndex = index;
                    firstFailingReference = referenceValue;
                    firstFailingCandidate = candidateValue;
                }
            }
        }

        // An empty input reports a mean of 0 instead of dividing 0 by 0.
        return new LlamaLogitComparison
        {
            IsWithinTolerance = !firstFailingIndex.HasValue,
            MaximumAbsoluteError = maximumAbsoluteError,
            MeanAbsoluteError = reference.Count == 0 ? 0.0f : (float)(absoluteSum / reference.Count),
            FirstFailingIndex = firstFailingIndex,
            FirstFailingReferenceValue = firstFailingReference,
            FirstFailingCandidateValue = firstFailingCandidate
        };
    }
}
