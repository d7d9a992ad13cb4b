using System.Text;
using SOLVELIA.LmRuntime.Gguf;
using SOLVELIA.LmRuntime.Tensors;

namespace SOLVELIA.LmRuntime.Tests.Gguf;

public sealed class GgufReaderTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test writes into its own temporary folder,
    /// which Dispose removes.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("gguf-reader-").FullName;

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    [Fact]
    public void WrittenFileReadsBackWithItsMetadataTensorAndDump()
    {
        string path = Write("small.gguf", version: 3);

        GgufModel model = GgufReader.Read(path, new GgufParseOptions());

        Assert.Equal(GgufByteOrder.LittleEndian, model.ByteOrder);
        Assert.True(model.TryGetString("general.architecture", out string architecture));
        Assert.Equal("llama", architecture);
        Assert.True(model.TryGetUInt32("llama.context_length", out uint context));
        Assert.Equal(16u, context);
        Assert.True(model.TryGetTensor("output_norm.weight", out GgufTensorDescriptor? tensor));
        Assert.Equal(GgmlTensorType.F32, tensor.GgmlType);
        Assert.Equal(16UL, tensor.ByteLength);
        // AbsoluteOffset counts from the start of the file, and tensor data must begin on an
        // alignment boundary.
        Assert.Equal(0UL, tensor.AbsoluteOffset % model.Alignment);
        using (FileStream stream = File.OpenRead(path))
        {
            var bytes = new byte[16];
            stream.Position = (long)tensor.AbsoluteOffset;
            stream.ReadExactly(bytes);
            Assert.Equal([1f, 2f, 3f, 4f], Enumerable.Range(0, 4).Select(i => BitConverter.ToSingle(bytes, i * 4)));
        }

        string dump = GgufDumpWriter.Write(model);
        Assert.Contains("metadata.general.architecture: llama", dump);
        Assert.Contains("tensor.output_norm.weight: type=F32 dims=[4]", dump);
    }

    [Fact]
    public void TryReadReportsMalformedFilesInsteadOfThrowing()
    {
        string badVersion = Write("version.gguf", version: 9);
        string truncated = Path.Combine(_folder, "truncated.gguf");
        // The header alone takes 24 bytes: magic, version and two 64-bit counts. Cutting at 40
        // ends inside the first metadata key, whose 8-byte length plus 20 characters would reach
        // byte 52.
        File.WriteAllBytes(truncated, File.ReadAllBytes(Write("whole.gguf", version: 3))[..40]);
        // Eight bytes whose first four are not the "GGUF" magic.
        File.WriteAllBytes(Path.Combine(_folder, "magic.gguf"), Encoding.ASCII.GetBytes("GGML0000"));

        Assert.False(GgufReader.TryRead(badVersion).Succeeded);
        Assert.False(GgufReader.TryRead(truncated).Succeeded);
        Assert.NotEmpty(GgufReader.TryRead(Path.Combine(_folder, "magic.gguf")).Diagnostics);
    }

    [Fact]
    public void TensorTypeCodeIsTheFileFormats()
    {
        // GGUF stores GGML_TYPE_I32 as 26; the code follows the tensor's name, dimension count and one dimension.
        string path = Write("i32.gguf", version: 3);
        byte[] bytes = File.ReadAllBytes(path);
        // IndexOf finds the name's bytes after its length prefix in the tensor info; 18 is the
        // name's byte length.
        BitConverter.TryWriteBytes(bytes.AsSpan(bytes.AsSpan().IndexOf("output_norm.weight"u8) + 18 + 4 + 8), 26u);
        File.WriteAllBytes(path, bytes);

        Assert.True(GgufReader.Read(path, new GgufParseOptions()).TryGetTensor("output_norm.weight", out GgufTensorDescriptor? tensor));
        Assert.Equal(GgmlTensorType.I32, tensor.GgmlType);
        // I32 takes four bytes per element like F32, so four elements still take 16 bytes.
        Assert.Equal(16UL, tensor.ByteLength);
    }

    private string Write(string name, uint version)
    {
        string path = new TestGgufWriter()
            .Add("general.architecture", "llama")
            .Add("llama.context_length", 16u)
            .Tensor("output_norm.weight", [1f, 2f, 3f, 4f], GgmlTensorType.F32, 4)
            .Save(Path.Combine(_folder, name));
        byte[] bytes = File.ReadAllBytes(path);
        // The version is the 32-bit field right after the 4-byte magic. It is overwritten so tests
        // can write versions the reader has to refuse.
        BitConverter.TryWriteBytes(bytes.AsSpan(4), version);
        File.WriteAllBytes(path, bytes);
        return path;
    }
}
