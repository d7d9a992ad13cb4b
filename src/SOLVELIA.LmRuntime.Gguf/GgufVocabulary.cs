namespace SOLVELIA.LmRuntime.Gguf;

public enum GgufByteOrder
{
    /// <summary>
    /// Unknown leaves the byte order to be decided elsewhere rather than naming one.
    /// </summary>
    Unknown,
    LittleEndian,
    BigEndian
}

public enum GgufMetadataValueType:uint
{
    /// <summary>
    /// The explicit numeric values are fixed and must not be renumbered.
    /// </summary>
    UInt8 = 0,
    Int8 = 1,
    UInt16 = 2,
    Int16 = 3,
    UInt32 = 4,
    Int32 = 5,
    Float32 = 6,
    Bool = 7,
    String = 8,
    Array = 9,
    UInt64 = 10,
    Int64 = 11,
    Float64 = 12
}

public enum GgufArtifactKind
{
    BaseModel,
    VocabOnly,
    LoraSidecar,
    MultimodalProjectorSidecar,
    MultiTokenPredictionSidecar
}
