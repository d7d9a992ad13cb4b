/*
 * Compares a kernel's output with reference values and reports the largest absolute elementwise
 * difference and whether the comparison passed.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Kernels.Cpu;

public sealed class QuantizedKernelParityReport
{
    [Display(Name = "Passed")] public bool Passed { get; init; }

    [Display(Name = "Max Absolute Error")]
    public float MaxAbsoluteError { get; init; }
}

public static class QuantizedKernelParityRunner
{
    public static QuantizedKernelParityReport CompareAgainstReference(
        ReadOnlySpan<float> reference,
        ReadOnlySpan<float> actual,
        float tolerance = 0.0001f)
    {
        // Only the shared prefix is compared, but unequal lengths still fail. A NaN difference
        // makes Math.Max return NaN, which fails the tolerance test, and two empty spans pass with
        // an error of 0.
        int length = Math.Min(reference.Length, actual.Length);
        float maximumError = 0;

        for (int i = 0; i < length; i++)
        {
            maximumError = Math.Max(
                maximumError,
                Math.Abs(reference[i] - actual[i]));
        }

        return new QuantizedKernelParityReport
        {
            Passed = maximumError <= tolerance && reference.Length == actual.Length,
            MaxAbsoluteError = maximumError
        };
    }
}
