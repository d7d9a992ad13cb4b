using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Gguf;

/// <summary>Represents a parsed third-party GGUF container.</summary>
public sealed class GgufModel
{
	/// <summary>Gets the source path.</summary>
	[Display(Name = "Path")]
	public string Path { get; init; } = string.Empty;

	/// <summary>Gets the GGUF format version.</summary>
	[Display(Name = "Version")]
	public uint Version { get; init; }

	/// <summary>Gets the byte order used for primitive values.</summary>
	[Display(Name = "Byte Order")]
	public GgufByteOrder ByteOrder { get; init; } = GgufByteOrder.LittleEndian;

	/// <summary>Gets the source file length.</summary>
	[Display(Name = "File Length")]
	public long FileLength { get; init; }

	/// <summary>Gets absolute metadata in ordinal key order.</summary>
	[Display(Name = "Metadata")]
	public IReadOnlyDictionary<string, GgufMetadataValue> Metadata { get; init; }
		= new Dictionary<string, GgufMetadataValue>(StringComparer.Ordinal);

	/// <summary>Gets tensor descriptors in the order declared by the header.</summary>
	[Display(Name = "Tensors")]
	public IReadOnlyList<GgufTensorDescriptor> Tensors { get; init; } = Array.Empty<GgufTensorDescriptor>();

	/// <summary>Gets the first absolute byte offset reserved for tensor data.</summary>
	[Display(Name = "Tensor Data Offset")]
	public ulong TensorDataOffset { get; init; }

	/// <summary>Gets the alignment used for tensor data.</summary>
	[Display(Name = "Alignment")]
	public uint Alignment { get; init; }

	/// <summary>Gets the inferred artifact kind.</summary>
	[Display(Name = "Artifact Kind")]
	public GgufArtifactKind ArtifactKind { get; init; }

	/// <summary>Gets split or sharded file inventory data.</summary>
	[Display(Name = "Shard")]
	public GgufShardInfo Shard { get; init; } = new();

	/// <summary>Loads a parsed GGUF metadata and tensor inventory from disk.</summary>
	public static GgufModel Load(string path, GgufParseOptions? options = null)
		=> GgufReader.Read(path, options ?? new GgufParseOptions());

	/// <summary>Attempts to read a string metadata value.</summary>
	public bool TryGetString(string key, out string value)
	{
		// Keys must be non-blank; a null or whitespace key throws instead of returning false.
		ArgumentException.ThrowIfNullOrWhiteSpace(key);
		if (Metadata.TryGetValue(key, out GgufMetadataValue? metadataValue)
			&& metadataValue.Value is string text)
		{
			value = text;
			return true;
		}
		value = string.Empty;
		return false;
	}

	/// <summary>Attempts to read an unsigned or non-negative integer metadata value.</summary>
	public bool TryGetUInt32(string key, out uint value)
	{
		ArgumentException.ThrowIfNullOrWhiteSpace(key);
		if (Metadata.TryGetValue(key, out GgufMetadataValue? metadataValue))
		{
			// Only uint, ulong and int are accepted; byte, ushort and long values return false
			// even when they fit.
			switch (metadataValue.Value)
			{
				case uint unsigned:
					value = unsigned;
					return true;
				case ulong wide when wide <= uint.MaxValue:
					value = (uint)wide;
					return true;
				// Negative ints are rejected so a value like -1 never becomes 4294967295.
				case int signed when signed >= 0:
					value = (uint)signed;
					return true;
			}
		}
		value = 0;
		return false;
	}

	/// <summary>Attempts to read a floating point metadata value.</summary>
	public bool TryGetSingle(string key, out float value)
	{
		ArgumentException.ThrowIfNullOrWhiteSpace(key);
		if (Metadata.TryGetValue(key, out GgufMetadataValue? metadataValue))
		{
			switch (metadataValue.Value)
			{
				case float single:
					value = single;
					return true;
				// A double outside float range is rejected rather than becoming infinity; NaN
				// fails both comparisons and is also rejected.
				case double wide when wide is >= float.MinValue and <= float.MaxValue:
					value = (float)wide;
					return true;
			}
		}
		value = 0;
		return false;
	}

	/// <summary>Finds a tensor descriptor by exact name.</summary>
	public bool TryGetTensor(string name, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out GgufTensorDescriptor? tensor)
	{
		ArgumentException.ThrowIfNullOrWhiteSpace(name);
		// This is a linear scan with ordinal, case-sensitive matching; if names repeat, the first
		// in header order wins.
		tensor = Tensors.FirstOrDefault(candidate => string.Equals(candidate.Name, name, StringComparison.Ordinal));
		return tensor is not null;
	}
}
