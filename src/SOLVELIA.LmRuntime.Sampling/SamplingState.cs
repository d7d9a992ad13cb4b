/*
 * Holds the per-run history shared by the sampler and the controller: how many tokens were
 * recorded, how often each id occurred, and a generator seeded from SamplingOptions.Seed so that
 * equal seeds give equal draws.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Sampling
{
    public sealed class SamplingState
    {
        private int _generatedTokenCount;
        private readonly Dictionary<int, int> _tokenCounts = new();

        public SamplingState(SamplingOptions options)
        {
            ArgumentNullException.ThrowIfNull(options);
            Random = new Xoshiro256StarStar(options.Seed);
        }

        [Display(Name = "Random")]
        public Xoshiro256StarStar Random { get; }

        [Display(Name = "Generated Token Count")]
        public int GeneratedTokenCount => _generatedTokenCount;

        [Display(Name = "Token Counts")]
        public IReadOnlyDictionary<int, int> TokenCounts => _tokenCounts;

        /// <summary>
        /// Both counters use checked arithmetic, so overflow throws. Only negative ids are rejected
        /// here; GenerationController checks the vocabulary bound before it calls this.
        /// </summary>
        public void RecordToken(int tokenId)
        {
            ArgumentOutOfRangeException.ThrowIfNegative(tokenId);
            int current = _tokenCounts.GetValueOrDefault(tokenId);
            _tokenCounts[tokenId] = checked(current + 1);
            _generatedTokenCount = checked(_generatedTokenCount + 1);
        }

        public int GetTokenCount(int tokenId)
        {
            ArgumentOutOfRangeException.ThrowIfNegative(tokenId);
            return _tokenCounts.GetValueOrDefault(tokenId);
        }
    }
}
