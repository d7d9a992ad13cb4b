/*
 * Record holding the result of a repair over load sessions: the resulting session list and a count
 * of retired duplicate current sessions.
 */
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using Microsoft.Extensions.DependencyInjection;
namespace GaldeVo.Connect.Infrastructure.Services;

internal sealed record SolveliaLoadSessionCurrentSelectionRepair(
    IReadOnlyList<SolveliaMemoryLoadSession> Sessions,
    int RetiredDuplicateCurrentSessionCount);
