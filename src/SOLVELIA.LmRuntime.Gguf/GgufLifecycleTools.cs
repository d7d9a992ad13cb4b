/*
 * Two static helpers work on GGUF files outside the mapped reader. One hashes the raw file bytes
 * with SHA-256, and the other serializes a parsed model's header facts and tensor catalog to
 * indented JSON.
 */
using System.Buffers;
using System.Buffers.Binary;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Security.Cryptography;
using System.Text.Json;
using SOLVELIA.LmRuntime.Tensors;

namespace SOLVELIA.LmRuntime.Gguf;

public static class GgufHashingReader
{
    public static string ComputeSha256(string path)
    {
        using var stream = File.OpenRead(path);
        // The stream is read to its end and the hex digest is lowercased, so a 32-byte hash yields
        // 64 lowercase hex characters.
        return Convert.ToHexString(SHA256.HashData(stream)).ToLowerInvariant();
    }
}

public static class GgufJsonDumpWriter
{
    public static string Write(GgufModel model)
    {
        ArgumentNullException.ThrowIfNull(model);
        return JsonSerializer.Serialize(new
        {
            model.Path,
            model.Version,
            ArtifactKind = model.ArtifactKind.ToString(),
            TensorCount = model.Tensors.Count,
            MetadataCount = model.Metadata.Count,
            Tensors = model.Tensors.Select(t => new
            {
                t.Name,
                Type = t.GgmlType,
                t.Dimensions,
                t.AbsoluteOffset,
                t.ByteLength
            }).ToArray()
        }, new JsonSerializerOptions { WriteIndented = true });
    }
}
