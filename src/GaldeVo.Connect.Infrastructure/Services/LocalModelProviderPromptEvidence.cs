/*
 * Checks that the prompt text about to be streamed to a model provider hashes to the same SHA-256
 * as the prompt recorded when the worker turn started. ForStreamHandoff picks an expected hash,
 * compares the stream hash with it, cross-checks the two start-time hashes, and sets Accepted only
 * when no finding was added. ComputeSha256 supplies the hashing.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Infrastructure.Services;

internal sealed record LocalModelProviderPromptEvidence(
    string ExpectedPromptSha256,
    string WorkerSessionPromptSha256,
    string ProviderStartPromptSha256,
    string StreamPromptSha256,
    bool Accepted,
    IReadOnlyList<string> Findings)
{
    public static LocalModelProviderPromptEvidence ForStreamHandoff(
        LocalModelProviderTurnStartResult startedTurn,
        string streamPromptText)
    {
        ArgumentNullException.ThrowIfNull(startedTurn);
        // A null stream prompt is hashed as empty text, so it fails the comparison instead of
        // throwing.
        streamPromptText ??= string.Empty;

        var workerSessionPromptSha256 = startedTurn.WorkerSession?.PromptSha256 ?? string.Empty;
        var providerStartPromptSha256 = startedTurn.PromptSha256;
        // The worker session hash takes precedence, and the provider start hash is the fallback,
        // so a blank session hash alone does not block the stream.
        var expectedPromptSha256 = !string.IsNullOrWhiteSpace(workerSessionPromptSha256)
            ? workerSessionPromptSha256
            : providerStartPromptSha256;
        var streamPromptSha256 = ComputeSha256(streamPromptText);
        var findings = new List<string>();

        if (string.IsNullOrWhiteSpace(expectedPromptSha256))
        {
            findings.Add("Provider SDK stream blocked: started worker prompt evidence is missing.");
        }
        else if (!string.Equals(streamPromptSha256, expectedPromptSha256, StringComparison.OrdinalIgnoreCase))
        {
            findings.Add("Provider SDK stream blocked: stream request prompt evidence does not match the started worker turn.");
        }

        // Runs only when both start hashes are non-blank, so a single missing one adds no finding
        // here.
        if (!string.IsNullOrWhiteSpace(workerSessionPromptSha256)
            && !string.IsNullOrWhiteSpace(providerStartPromptSha256)
            && !string.Equals(workerSessionPromptSha256, providerStartPromptSha256, StringComparison.OrdinalIgnoreCase))
        {
            findings.Add("Provider SDK stream blocked: worker session prompt evidence does not match provider start evidence.");
        }

        return new LocalModelProviderPromptEvidence(
            expectedPromptSha256,
            workerSessionPromptSha256,
            providerStartPromptSha256,
            streamPromptSha256,
            findings.Count == 0,
            findings);
    }

    public static string ComputeSha256(string value)
    {
        value ??= string.Empty;
        var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(value));
        // Produces lowercase hex, though the comparisons above ignore case anyway.
        return Convert.ToHexString(bytes).ToLowerInvariant();
    }
}
