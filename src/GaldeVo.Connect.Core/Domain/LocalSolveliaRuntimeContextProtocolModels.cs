/*
 * A field-kind enum with String as 0, and an internal struct holding the three options used to
 * render runtime context fields.
 */
namespace GaldeVo.Connect.Core.Domain;

public enum LocalSolveliaRuntimeContextProtocolFieldKind
{
    String = 0,
    Boolean = 1,
    Other = 2,
}

internal readonly record struct LocalSolveliaRuntimeContextFieldRenderOptions(
    string EntryPrefix,
    bool IncludeLongTermMemoryOnAccepted,
    bool EscapeStructuredValues);
