/*
 * Numeric type codes with fixed values, so entries are out of numeric order and the sequence has
 * gaps.
 */
namespace SOLVELIA.LmRuntime.Tensors;

public enum GgmlTensorType : uint
{
    F32 = 0,
    F16 = 1,
    Q4_0 = 2,
    Q4_1 = 3,
    Q5_0 = 6,
    Q5_1 = 7,
    Q8_0 = 8,
    Q8_1 = 9,
    Q2_K = 10,
    Q3_K = 11,
    Q4_K = 12,
    Q5_K = 13,
    Q6_K = 14,
    Q8_K = 15,
    I64 = 27,
    I32 = 26,
    I16 = 25,
    I8 = 24,
    F64 = 28,
    BF16 = 30,
    IQ4_NL = 20,
}
