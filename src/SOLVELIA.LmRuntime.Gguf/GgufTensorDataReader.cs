/*
 * Two helpers over a parsed GGUF model. One copies a tensor's absolute offset and byte length into
 * a payload range record, and the other labels the artifact kind from metadata keys, the file path
 * and the tensor count.
 */
using System.Buffers;
using System.Buffers.Binary;
using System.ComponentModel.DataAnnotations;
using System.IO.MemoryMappedFiles;
using SOLVELIA.LmRuntime.Tensors;

namespace SOLVELIA.LmRuntime.Gguf;

public sealed class GgufTensorPayloadView
{
    [Display(Name = "Absolute Offset")]
    public ulong AbsoluteOffset { get; init; }

    [Display(Name = "Length Bytes")]
    public ulong LengthBytes { get; init; }

    public static GgufTensorPayloadView FromTensor(GgufTensorDescriptor tensor)
    {
        ArgumentNullException.ThrowIfNull(tensor);
        return new()
        {
            AbsoluteOffset = tensor.AbsoluteOffset,
            LengthBytes = tensor.ByteLength
        };
    }
}

public static class GgufArtifactClassifier
{
    public static GgufArtifactKind Classify(GgufModel model)
    {
        ArgumentNullException.ThrowIfNull(model);
        // The checks run in order and the first match wins, so a file with both lora.alpha and
        // mmproj.type counts as a LoRA sidecar. A file matching none of them is a base model.
        if (model.Metadata.ContainsKey("lora.alpha") || model.Metadata.ContainsKey("adapter.lora.alpha"))
        {
            return GgufArtifactKind.LoraSidecar;
        }
        if (model.Metadata.ContainsKey("mmproj.type") || model.Path.Contains("mmproj", StringComparison.OrdinalIgnoreCase))
        {
            return GgufArtifactKind.MultimodalProjectorSidecar;
        }
        if (model.Metadata.ContainsKey("mtp.n_predict"))
        {
            return GgufArtifactKind.MultiTokenPredictionSidecar;
        }
        if (model.Tensors.Count == 0 && model.Metadata.Keys.Any(k => k.StartsWith("tokenizer.", StringComparison.Ordinal)))
        {
            return GgufArtifactKind.VocabOnly;
        }
        return GgufArtifactKind.BaseModel;
    }
}
