using System;
using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Sampling
{
    /// <summary>
    /// Result of feeding bytes to the stop matcher; Matched is derived from whether
    /// MatchedStopSequence is set.
    /// </summary>
    public sealed class StopSequenceMatchResult
    {
        /// <summary>
        /// Supplies the visible output bytes with a trailing matched stop sequence removed when configured.
        /// </summary>
        [Display(Name = "Visible Bytes")]
        public byte[] VisibleBytes { get; init; } = Array.Empty<byte>();

        /// <summary>
        /// Reports whether a stop sequence was matched.
        /// </summary>
        [Display(Name = "Matched")]
        public bool Matched => MatchedStopSequence is not null;

        /// <summary>
        /// Identifies the configured stop sequence that matched, or null when none matched.
        /// </summary>
        [Display(Name = "Matched Stop Sequence")]
        public string? MatchedStopSequence { get; init; }
    }
}
