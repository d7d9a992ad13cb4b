/*
 * Produces a reproducible pseudorandom stream. The constructor expands one 64-bit seed into four
 * state words with SplitMix64, NextUInt64 mixes and advances them, and NextUnitDouble turns each
 * output into a value for ProbabilitySampler's cumulative draw.
 */
using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Sampling
{
    public sealed class Xoshiro256StarStar
    {
        // XOSHIRO256** state; the seed is expanded into the state via SplitMix64 for reproducibility.
        private ulong _state0;
        private ulong _state1;
        private ulong _state2;
        private ulong _state3;

        /// <summary>
        /// Each call advances the shared splitMixState, so the four words are successive SplitMix64
        /// outputs.
        /// </summary>
        public Xoshiro256StarStar(ulong seed)
        {
            ulong splitMixState = seed;
            _state0 = NextSplitMix64(ref splitMixState);
            _state1 = NextSplitMix64(ref splitMixState);
            _state2 = NextSplitMix64(ref splitMixState);
            _state3 = NextSplitMix64(ref splitMixState);
        }

        // Advances the generator and returns the next pseudorandom 64-bit output.
        public ulong NextUInt64()
        {
            // The output and the shifted copy are both taken from state1 before the xors below
            // overwrite it.
            ulong result = RotateLeft(_state1 * 5UL, 7) * 9UL;
            ulong shiftedState = _state1 << 17;

            _state2 ^= _state0;
            _state3 ^= _state1;
            _state1 ^= _state2;
            _state0 ^= _state3;
            _state2 ^= shiftedState;
            _state3 = RotateLeft(_state3, 45);

            return result;
        }

        // Supplies a double in the half-open interval [0, 1) for cumulative selection.
        public double NextUnitDouble()
        {
            // Shifting by 11 keeps the upper 53 bits, which a double holds exactly, before
            // scaling.
            return (NextUInt64() >> 11) * 1.1102230246251565404236316680908e-16;
        }

        private static ulong NextSplitMix64(ref ulong state)
        {
            unchecked
            {
                state += 0x9E3779B97F4A7C15UL;
                ulong value = state;
                value = (value ^ (value >> 30)) * 0xBF58476D1CE4E5B9UL;
                value = (value ^ (value >> 27)) * 0x94D049BB133111EBUL;
                return value ^ (value >> 31);
            }
        }

        private static ulong RotateLeft(ulong value, int offset)
        {
            return (value << offset) | (value >> (64 - offset));
        }
    }
}
