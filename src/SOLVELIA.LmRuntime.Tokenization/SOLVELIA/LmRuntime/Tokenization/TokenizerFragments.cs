namespace SOLVELIA.LmRuntime.Tokenization; public enum SpecialTokenFragmentKind { RawText, Token }
