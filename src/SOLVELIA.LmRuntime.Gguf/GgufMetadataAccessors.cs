/*
 * Extension methods that pull typed values out of a model's Metadata dictionary. Each array
 * accessor locates an array through TryGetArray and converts it element by element with a shared
 * helper. It is all-or-nothing: the first element that fails conversion makes it return false with
 * an empty list. A missing key or a non-array value also yields false and an empty list. An empty
 * GGUF array succeeds with an empty list. The private converters accept several integral widths,
 * but only when the value fits the target range.
 */
namespace SOLVELIA.LmRuntime.Gguf;

/// <summary>Provides convenience accessors for common GGUF metadata arrays and scalars.</summary>
public static class GgufMetadataAccessors
{
	/// <summary>Attempts to read a Boolean metadata value.</summary>
	public static bool TryGetBoolean(this GgufModel model, string key, out bool value)
	{
		ArgumentNullException.ThrowIfNull(model);
		// Only a stored bool matches. A missing key or any other type returns false with value
		// false.
		if (model.Metadata.TryGetValue(key, out GgufMetadataValue? metadataValue) && metadataValue.Value is bool booleanValue)
		{
			value = booleanValue;
			return true;
		}
		value = false;
		return false;
	}

	/// <summary>Attempts to read a string array, including an empty GGUF array.</summary>
	public static bool TryGetStringArray(this GgufModel model, string key, out IReadOnlyList<string> values)
	{
		ArgumentNullException.ThrowIfNull(model);
		if (TryGetArray(model, key, out GgufMetadataArray? array))
		{
			// Capacity is preset from the item count, so the list does not grow while converting.
			List<string> converted = new(array.Items.Count);
			foreach (GgufMetadataValue item in array.Items)
			{
				// A single non-string element fails the whole array, and any strings already
				// converted are discarded.
				if (item.Value is not string text)
				{
					values = Array.Empty<string>();
					return false;
				}
				converted.Add(text);
			}
			values = converted;
			return true;
		}
		values = Array.Empty<string>();
		return false;
	}

	/// <summary>Attempts to read a single-precision numeric array, converting GGUF real scalar element types.</summary>
	public static bool TryGetSingleArray(this GgufModel model, string key, out IReadOnlyList<float> values)
	{
		ArgumentNullException.ThrowIfNull(model);
		if (TryGetArray(model, key, out GgufMetadataArray? array))
		{
			List<float> converted = new(array.Items.Count);
			foreach (GgufMetadataValue item in array.Items)
			{
				// Elements go through TryConvertSingle, so only float, double, int and uint
				// elements succeed.
				if (!TryConvertSingle(item.Value, out float value))
				{
					values = Array.Empty<float>();
					return false;
				}
				converted.Add(value);
			}
			values = converted;
			return true;
		}
		values = Array.Empty<float>();
		return false;
	}

	/// <summary>Attempts to read an integer array, accepting unsigned element representations when they fit in the signed range supported by the caller.</summary>
	public static bool TryGetInt32Array(this GgufModel model, string key, out IReadOnlyList<int> values)
	{
		ArgumentNullException.ThrowIfNull(model);
		if (TryGetArray(model, key, out GgufMetadataArray? array))
		{
			List<int> converted = new(array.Items.Count);
			foreach (GgufMetadataValue item in array.Items)
			{
				// Elements go through TryConvertInt32, so for example a ulong element above
				// int.MaxValue fails the whole array.
				if (!TryConvertInt32(item.Value, out int value))
				{
					values = Array.Empty<int>();
					return false;
				}
				converted.Add(value);
			}
			values = converted;
			return true;
		}
		values = Array.Empty<int>();
		return false;
	}

	/// <summary>Attempts to read an unsigned byte array, accepting integral representations that fit in one byte.</summary>
	public static bool TryGetByteArray(this GgufModel model, string key, out IReadOnlyList<byte> values)
	{
		ArgumentNullException.ThrowIfNull(model);
		if (TryGetArray(model, key, out GgufMetadataArray? array))
		{
			List<byte> converted = new(array.Items.Count);
			foreach (GgufMetadataValue item in array.Items)
			{
				// Elements go through TryConvertByte, so for example an int element of 300 fails
				// the whole array.
				if (!TryConvertByte(item.Value, out byte value))
				{
					values = Array.Empty<byte>();
					return false;
				}
				converted.Add(value);
			}
			values = converted;
			return true;
		}
		values = Array.Empty<byte>();
		return false;
	}

	/// <summary>Attempts to read a non-negative or signed integer metadata scalar.</summary>
	public static bool TryGetInt32(this GgufModel model, string key, out int value)
	{
		ArgumentNullException.ThrowIfNull(model);
		// The scalar uses the same conversion as array elements. For example, ulong 7 gives 7,
		// while ulong 3000000000 returns false with value 0.
		if (model.Metadata.TryGetValue(key, out GgufMetadataValue? metadataValue) && TryConvertInt32(metadataValue.Value, out int converted))
		{
			value = converted;
			return true;
		}
		value = 0;
		return false;
	}

	/// <summary>
	/// NotNullWhen(true) lets callers use array without a null check after a true result.
	/// </summary>
	private static bool TryGetArray(GgufModel model, string key, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out GgufMetadataArray? array)
	{
		if (model.Metadata.TryGetValue(key, out GgufMetadataValue? metadataValue) && metadataValue.Value is GgufMetadataArray metadataArray)
		{
			array = metadataArray;
			return true;
		}
		array = null;
		return false;
	}

	/// <summary>
	/// Casting a double outside float range gives infinity. Int and uint values above 2^24 may
	/// round: 16777217 becomes 16777216. Long, ulong and narrower integer types fall to default and
	/// fail.
	/// </summary>
	private static bool TryConvertSingle(object? value, out float converted)
	{
		switch (value)
		{
			case float floatValue:
				converted = floatValue;
				return true;
			case double doubleValue:
				converted = (float)doubleValue;
				return true;
			case int intValue:
				converted = intValue;
				return true;
			case uint uintValue:
				converted = uintValue;
				return true;
			default:
				converted = 0;
				return false;
		}
	}

	private static bool TryConvertByte(object? value, out byte converted)
	{
		switch (value)
		{
			case byte byteValue:
				converted = byteValue;
				return true;
			// Every case is guarded so the cast cannot wrap. For example, sbyte -1 and int 300
			// both reach default and fail. Long and ulong are not accepted at all.
			case sbyte signedByteValue when signedByteValue >= 0:
				converted = (byte)signedByteValue;
				return true;
			case ushort unsignedShortValue when unsignedShortValue <= byte.MaxValue:
				converted = (byte)unsignedShortValue;
				return true;
			case short signedShortValue when signedShortValue >= 0 && signedShortValue <= byte.MaxValue:
				converted = (byte)signedShortValue;
				return true;
			case uint unsignedIntValue when unsignedIntValue <= byte.MaxValue:
				converted = (byte)unsignedIntValue;
				return true;
			case int signedIntValue when signedIntValue >= 0 && signedIntValue <= byte.MaxValue:
				converted = (byte)signedIntValue;
				return true;
			default:
				converted = 0;
				return false;
		}
	}

	/// <summary>
	/// Byte, sbyte, short and ushort always fit in int, so only the wider types carry range guards.
	/// For example, uint 2147483648 fails, while long -5 converts to -5.
	/// </summary>
	private static bool TryConvertInt32(object? value, out int converted)
	{
		switch (value)
		{
			case int intValue:
				converted = intValue;
				return true;
			case uint unsignedIntValue when unsignedIntValue <= int.MaxValue:
				converted = (int)unsignedIntValue;
				return true;
			case long longValue when longValue is >= int.MinValue and <= int.MaxValue:
				converted = (int)longValue;
				return true;
			case ulong unsignedLongValue when unsignedLongValue <= int.MaxValue:
				converted = (int)unsignedLongValue;
				return true;
			case byte byteValue:
				converted = byteValue;
				return true;
			case sbyte signedByteValue:
				converted = signedByteValue;
				return true;
			case short shortValue:
				converted = shortValue;
				return true;
			case ushort unsignedShortValue:
				converted = unsignedShortValue;
				return true;
			default:
				converted = 0;
				return false;
		}
	}
}
