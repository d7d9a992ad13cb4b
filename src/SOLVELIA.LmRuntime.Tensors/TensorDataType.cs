/*
 * Runtime data type identifiers, numbered contiguously and independent of the GGML codes; several
 * members, such as MXFP4 and TQ1_0, have no catalog entry.
 */
namespace SOLVELIA.LmRuntime.Tensors;

public enum TensorDataType
{
    Unknown = -1,

    Float32 = 0,

    Float16 = 1,

    BFloat16 = 2,

    Int8 = 3,

    Int16 = 4,

    Int32 = 5,

    Int64 = 6,

    Q4_0 = 7,

    Q4_1 = 8,

    Q5_0 = 9,

    Q5_1 = 10,

    Q8_0 = 11,

    Q8_1 = 12,

    Q2_K = 13,

    Q3_K = 14,

    Q4_K = 15,

    Q5_K = 16,

    Q6_K = 17,

    IQ4_NL = 18,

    MXFP4 = 19,

    NVFP4 = 20,

    TQ1_0 = 21,

    TQ2_0 = 22,
}
