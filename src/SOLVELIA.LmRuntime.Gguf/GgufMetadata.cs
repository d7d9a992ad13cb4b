/*
 * Defines the parsed-catalog records (tensor descriptors, shard info, validation reports and
 * errors) and two operations on GGUF files. GgufStrictValidator loads a model and collects the
 * problems it finds into a report instead of throwing. It covers tensor names, empty payloads,
 * overlapping payloads and metadata keys checked by GgufMetadataKeyPolicy. GgufShardResolver lists
 * the files in the same directory that belong to one split model.
 */
using System.Buffers;
using System.Buffers.Binary;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text.RegularExpressions;
using SOLVELIA.LmRuntime.Tensors;

namespace SOLVELIA.LmRuntime.Gguf;

public sealed class GgufShardInfo
{
    [Display(Name = "Shard Index")]
    public int? ShardIndex { get; init; }

    [Display(Name = "Shard Count")]
    public int? ShardCount { get; init; }

    /// <summary>
    /// Comparison with a null ShardCount is false, so an unknown count and a count of 1 both read
    /// as unsharded.
    /// </summary>
    [Display(Name = "Is Sharded")]
    public bool IsSharded => ShardCount > 1;
}

public sealed class GgufTensorDescriptor
{
    [Display(Name = "Name")]
    public string Name { get; init; } = string.Empty;

    [Display(Name = "Dimensions")]
    public IReadOnlyList<ulong> Dimensions { get; init; } = [];

    [Display(Name = "Ggml Type")]
    public GgmlTensorType GgmlType { get; init; }

    [Display(Name = "Element Count")]
    public ulong ElementCount { get; init; }

    [Display(Name = "Relative Offset")]
    public ulong RelativeOffset { get; init; }

    [Display(Name = "Absolute Offset")]
    public ulong AbsoluteOffset { get; init; }

    [Display(Name = "Byte Length")]
    public ulong ByteLength { get; init; }
}

public sealed class GgufValidationReport
{
    /// <summary>
    /// Validity comes from the error list alone, so a report can carry a loaded Model and still be
    /// invalid.
    /// </summary>
    [Display(Name = "Is Valid")]
    public bool IsValid => Errors.Count == 0;

    [Display(Name = "Errors")]
    public IReadOnlyList<GgufValidationError> Errors { get; init; } = [];

    [Display(Name = "Model")]
    public GgufModel? Model { get; init; }
}

public sealed class GgufValidationError
{
    [Display(Name = "Code")]
    public string Code { get; init; } = string.Empty;

    [Display(Name = "Message")]
    public string Message { get; init; } = string.Empty;

    [Display(Name = "Byte Offset")]
    public ulong? ByteOffset { get; init; }
}

public static class GgufStrictValidator
{
    public static GgufValidationReport Validate(string path, GgufParseOptions? options = null)
    {
        var errors = new List<GgufValidationError>();
        // A blank or missing path becomes an error entry rather than an exception, and the report
        // then has no Model.
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
        {
            errors.Add(new()
            {
                Code = "file_not_found",
                Message = "The GGUF file does not exist."
            });
            return new() { Errors = errors };
        }

        try
        {
            GgufModel model = GgufModel.Load(path, options);
            // Ordinal comparison means names that differ only in case count as distinct.
            var names = new HashSet<string>(StringComparer.Ordinal);
            foreach (GgufTensorDescriptor tensor in model.Tensors)
            {
                if (string.IsNullOrWhiteSpace(tensor.Name))
                {
                    errors.Add(new()
                    {
                        Code = "empty_tensor_name",
                        Message = "A tensor has an empty name.",
                        ByteOffset = tensor.AbsoluteOffset
                    });
                }
                // Empty names also go into the set, so a second empty-named tensor is reported
                // both as empty and as a duplicate.
                if (!names.Add(tensor.Name))
                {
                    errors.Add(new()
                    {
                        Code = "duplicate_tensor_name",
                        Message = $"Duplicate tensor '{tensor.Name}'.",
                        ByteOffset = tensor.AbsoluteOffset
                    });
                }
                if (tensor.ByteLength == 0)
                {
                    errors.Add(new()
                    {
                        Code = "empty_tensor_payload",
                        Message = $"Tensor '{tensor.Name}' has zero byte length.",
                        ByteOffset = tensor.AbsoluteOffset
                    });
                }
            }

            // Sorting by offset, with name breaking ties, lets each tensor be checked against the
            // one sorted just before it. A tensor at 0 with length 32 followed by one at 16 gives
            // previousEnd 32 > 16, so the second is reported as overlapping.
            GgufTensorDescriptor[] ordered = model.Tensors
                .OrderBy(tensor => tensor.AbsoluteOffset)
                .ThenBy(tensor => tensor.Name, StringComparer.Ordinal)
                .ToArray();
            for (int index = 1; index < ordered.Length; index++)
            {
                GgufTensorDescriptor previous = ordered[index - 1];
                GgufTensorDescriptor current = ordered[index];
                // An overflowing end throws OverflowException, which the filtered catch below
                // turns into parse_failed. The errors already collected stay in the report, which
                // then has no Model.
                ulong previousEnd = checked(previous.AbsoluteOffset + previous.ByteLength);
                if (current.AbsoluteOffset < previousEnd)
                {
                    errors.Add(new()
                    {
                        Code = "overlapping_tensor_payload",
                        Message = $"Tensor '{current.Name}' overlaps tensor '{previous.Name}'.",
                        ByteOffset = current.AbsoluteOffset
                    });
                }
            }

            foreach (string key in model.Metadata.Keys)
            {
                GgufValidationError? error = GgufMetadataKeyPolicy.Validate(key);
                if (error is not null)
                {
                    errors.Add(error);
                }
            }
            return new() { Errors = errors, Model = model };
        }
        catch (GgufFormatException exception)
        {
            // Format errors keep the parser's own code and byte offset.
            errors.Add(new()
            {
                Code = exception.Code,
                Message = exception.Message,
                ByteOffset = exception.ByteOffset
            });
            return new() { Errors = errors };
        }
        catch (Exception exception) when (exception is IOException or InvalidDataException or ArgumentException or OverflowException or UnauthorizedAccessException)
        {
            // Only the exception types listed in the filter become parse_failed; any other
            // exception propagates to the caller.
            errors.Add(new()
            {
                Code = "parse_failed",
                Message = exception.Message
            });
            return new() { Errors = errors };
        }
    }
}

public static class GgufShardResolver
{
    /// <summary>
    /// For models/m-00002-of-00003.gguf the prefix is m, so m-00001-of-00003.gguf through
    /// m-00003-of-00003.gguf in that directory are returned as full paths.
    /// </summary>
    public static IReadOnlyList<string> ResolveShards(string path)
    {
        // A blank path yields an empty list rather than an exception, and so does a missing
        // directory.
        if (string.IsNullOrWhiteSpace(path))
        {
            return [];
        }
        var file = new FileInfo(path);
        if (!file.Directory!.Exists)
        {
            return [];
        }
        string baseName = file.Name;
        // Strips a suffix like -00001-of-00003.gguf. For an unsplit name nothing matches and the
        // prefix keeps the .gguf ending, so only the file itself and names made of its full name
        // plus a shard suffix are picked up.
        const string ShardSuffix = @"-\d{5}-of-\d{5}\.gguf$";
        string prefix = Regex.Replace(baseName, ShardSuffix, string.Empty, RegexOptions.IgnoreCase);
        Regex shardName = new("^" + Regex.Escape(prefix) + ShardSuffix, RegexOptions.IgnoreCase);
        // Only *.gguf files are enumerated. Case-insensitive ordinal sorting puts the zero-padded
        // five-digit indexes in numeric order.
        return file.Directory.EnumerateFiles("*.gguf")
            .Where(candidate => candidate.Name.Equals(baseName, StringComparison.OrdinalIgnoreCase) ||
                shardName.IsMatch(candidate.Name))
            .OrderBy(candidate => candidate.Name, StringComparer.OrdinalIgnoreCase)
            .Select(candidate => candidate.FullName)
            .ToArray();
    }
}
