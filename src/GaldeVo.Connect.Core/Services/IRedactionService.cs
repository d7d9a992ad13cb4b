/*
 * Declares redaction of a single string and of a string dictionary, the latter returning a
 * read-only dictionary.
 */
namespace GaldeVo.Connect.Core.Services;

public interface IRedactionService
{
    string Redact(string input);

    IReadOnlyDictionary<string, string> RedactDictionary(IReadOnlyDictionary<string, string> values);
}
