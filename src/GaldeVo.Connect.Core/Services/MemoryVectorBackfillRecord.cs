/*
 * Internal positional record pairing a memory type and id with its JSON record, a status string
 * and its update time.
 */
using System;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

internal sealed record MemoryVectorBackfillRecord(
    string MemoryType,
    string MemoryId,
    JsonObject Record,
    string Status,
    DateTimeOffset UpdatedUtc);
