/*
 * Renders a GgufModel as line-oriented "key: value" text. It writes the header fields first, then
 * metadata sorted by ordinal key, then tensors in list order. Header counts and values are
 * formatted with the invariant culture. Metadata arrays are summarized as element type and item
 * count, not listed.
 */
using System.Globalization;
using System.Text;

namespace SOLVELIA.LmRuntime.Gguf;

/// <summary>Writes deterministic third-party GGUF inventory output.</summary>
public static class GgufDumpWriter
{
	/// <summary>Serializes a parsed GGUF container into stable diagnostic text.</summary>
	public static string Write(GgufModel model)
	{
		ArgumentNullException.ThrowIfNull(model);
		StringBuilder text = new();
		text.AppendLine($"path: {model.Path}");
		text.AppendLine($"version: {model.Version.ToString(CultureInfo.InvariantCulture)}");
		text.AppendLine($"artifact_kind: {model.ArtifactKind}");
		text.AppendLine($"alignment: {model.Alignment.ToString(CultureInfo.InvariantCulture)}");
		text.AppendLine($"tensor_data_offset: {model.TensorDataOffset.ToString(CultureInfo.InvariantCulture)}");
		text.AppendLine($"metadata_count: {model.Metadata.Count.ToString(CultureInfo.InvariantCulture)}");
		// The ordinal sort makes output independent of dictionary enumeration order and culture.
		foreach (KeyValuePair<string, GgufMetadataValue> item in model.Metadata.OrderBy(item => item.Key, StringComparer.Ordinal))
		{
			text.AppendLine($"metadata.{item.Key}: {FormatValue(item.Value)}");
		}
		text.AppendLine($"tensor_count: {model.Tensors.Count.ToString(CultureInfo.InvariantCulture)}");
		foreach (GgufTensorDescriptor tensor in model.Tensors)
		{
			// Dimensions are comma-joined with no spaces, for example dims=[4096,32000].
			text.AppendLine($"tensor.{tensor.Name}: type={tensor.GgmlType} dims=[{string.Join(',', tensor.Dimensions)}] offset={tensor.AbsoluteOffset} bytes={tensor.ByteLength}");
		}
		return text.ToString();
	}

	private static string FormatValue(GgufMetadataValue value)
	{
		if (value.Value is GgufMetadataArray array)
		{
			// For example, an array of 3 string items would print as its element type followed by
			// [3].
			return $"{array.ElementType}[{array.Items.Count.ToString(CultureInfo.InvariantCulture)}]";
		}
		// A null value prints as an empty string after the colon.
		return value.Value?.ToString() ?? string.Empty;
	}
}
