/*
 * Defines two internal enums: a finding style with two values, and eight kinds of stored-snapshot
 * finding.
 */
namespace GaldeVo.Connect.Infrastructure.Services;

using System.Security.Cryptography;
using GaldeVo.Connect.Core.Domain;

internal enum LocalModelStoredSnapshotFindingStyle
{
    Repair,
    Runtime
}

internal enum StoredSnapshotFindingKind
{
    MissingPath,
    MissingSha256,
    InvalidByteCount,
    PathOutsideRoot,
    MissingFile,
    ReparsePoint,
    ByteCountMismatch,
    HashMismatch
}
