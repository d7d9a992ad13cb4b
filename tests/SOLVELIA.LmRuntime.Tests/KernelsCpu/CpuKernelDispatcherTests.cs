using System.Runtime.Intrinsics.Arm;
using System.Runtime.Intrinsics.X86;
using SOLVELIA.LmRuntime.Kernels.Cpu;

namespace SOLVELIA.LmRuntime.Tests.KernelsCpu;

public class CpuKernelDispatcherTests
{
    /// <summary>
    /// Each hardware tier is paired with the running CPU's intrinsic support check.
    /// </summary>
    private static readonly (CpuKernelTier Tier, bool Supported)[] HardwareTiers =
    [
        (CpuKernelTier.Avx2, Avx2.IsSupported),
        (CpuKernelTier.Avx512, Avx512F.IsSupported),
        (CpuKernelTier.AdvSimd, AdvSimd.IsSupported),
    ];

    /// <summary>
    /// Auto, Scalar and PortableVector run on any CPU, so they are always tested; hardware tiers
    /// run only where supported.
    /// </summary>
    public static TheoryData<CpuKernelTier> SupportedTiers()
    {
        var tiers = new TheoryData<CpuKernelTier> { CpuKernelTier.Auto, CpuKernelTier.Scalar, CpuKernelTier.PortableVector };
        foreach (var (tier, supported) in HardwareTiers)
            if (supported) tiers.Add(tier);
        return tiers;
    }

    [Theory]
    [MemberData(nameof(SupportedTiers))]
    public void Float32DotAndMatVecMatchTheExactSumAtEachSupportedTier(CpuKernelTier tier)
    {
        // 19 columns leave a scalar tail after every vector width.
        const int rows = 3, columns = 19;
        float[] matrix = Enumerable.Range(0, rows * columns).Select(i => (i % 7 - 3) * 0.5f).ToArray();
        float[] vector = Enumerable.Range(0, columns).Select(i => i * 0.25f).ToArray();
        float[] output = new float[rows];

        // This is row 1 of the matrix, so the single dot product is checked against that row's
        // expected sum.
        float dot = CpuKernelDispatcher.DotFloat32(matrix.AsSpan(columns, columns), vector, tier, out var selection);
        CpuKernelDispatcher.MatVecFloat32(matrix, rows, columns, vector, output, tier, out _);

        // An explicit tier must be used exactly as asked; Auto may select any tier.
        Assert.Equal(tier == CpuKernelTier.Auto ? selection.SelectedTier : tier, selection.SelectedTier);
        for (int row = 0; row < rows; row++)
        {
            float expected = 0;
            for (int column = 0; column < columns; column++) expected += matrix[row * columns + column] * vector[column];
            // Four decimal places, because vector kernels add the products in a different order
            // than this loop.
            Assert.Equal(expected, output[row], 4);
            if (row == 1) Assert.Equal(expected, dot, 4);
        }
    }

    [Fact]
    public void AnExplicitTierTheCpuLacksIsRefusedBeforeOutputIsWritten()
    {
        float[] output = [42f];
        // One output buffer is shared by every refused call, so any write before the refusal would
        // change the 42.
        foreach (var (tier, _) in HardwareTiers.Where(t => !t.Supported))
        {
            Assert.Throws<PlatformNotSupportedException>(() => CpuKernelDispatcher.DotFloat32([1f], [1f], tier, out _));
            Assert.Throws<PlatformNotSupportedException>(() => CpuKernelDispatcher.MatVecFloat32([1f], 1, 1, [1f], output, tier, out _));
        }

        Assert.Equal(42f, output[0]);
        // No CPU supports both the x86 and the Arm tiers, so at least one refusal is always
        // exercised.
        Assert.Contains(HardwareTiers, t => !t.Supported);
    }
}
