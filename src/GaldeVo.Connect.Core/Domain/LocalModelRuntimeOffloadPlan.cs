/*
 * Builds an immutable offload plan for a local model from a registry entry's GPU memory figures,
 * then refines it with an offload preference and a backend/device selection. FromRegistryEntry
 * picks one of four modes. ApplyPreference and ApplyBackendDeviceSelection each return a `with`
 * copy whose Findings list is copied from the current plan and then appended to.
 * ApplyBackendDeviceSelection reads Preference, so selectors are cleared for CPU-only only if
 * ApplyPreference ran first. Neither method resets BlocksRuntimeReadiness to false once it is
 * true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Text;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelRuntimeOffloadPlan
{
    [Display(Name = "Preference")]
    public LocalModelRuntimeOffloadPreference Preference { get; init; }

    [Display(Name = "Mode")]
    public LocalModelRuntimeOffloadMode Mode { get; init; }

    [Display(Name = "CPU Fallback Allowed")]
    public bool CpuFallbackAllowed { get; init; } = true;

    [Display(Name = "GPU Eligible")]
    public bool GpuEligible { get; init; }

    [Display(Name = "GPU Memory Required")]
    public bool GpuMemoryRequired { get; init; }

    [Display(Name = "Required GPU Memory Bytes")]
    public long RequiredGpuMemoryBytes { get; init; }

    [Display(Name = "Local GPU Memory Bytes")]
    public long LocalGpuMemoryBytes { get; init; }

    [Display(Name = "Hardware Profile Source")]
    public string HardwareProfileSource { get; init; } = string.Empty;

    [Display(Name = "Preferred Backend ID")]
    public string PreferredBackendId { get; init; } = string.Empty;

    [Display(Name = "Preferred Device ID")]
    public string PreferredDeviceId { get; init; } = string.Empty;

    [Display(Name = "Blocks Runtime Readiness")]
    public bool BlocksRuntimeReadiness { get; init; }

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];

    public static LocalModelRuntimeOffloadPlan FromRegistryEntry(LocalModelRegistryEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry);

        // Runs before the zero check, so a negative value never counts as "no GPU needed". For
        // example, required -1 yields InvalidEvidence, not CpuOnly.
        if (entry.RequiredGpuMemoryBytes < 0 || entry.LocalGpuMemoryBytes < 0)
        {
            return new LocalModelRuntimeOffloadPlan
            {
                Mode = LocalModelRuntimeOffloadMode.InvalidEvidence,
                CpuFallbackAllowed = false,
                RequiredGpuMemoryBytes = entry.RequiredGpuMemoryBytes,
                LocalGpuMemoryBytes = entry.LocalGpuMemoryBytes,
                HardwareProfileSource = entry.HardwareProfileSource,
                BlocksRuntimeReadiness = true,
                Findings =
                [
                    "Runtime blocked: verified hardware evidence has invalid GPU memory byte values."
                ]
            };
        }

        // Zero required memory means a CPU path. GpuEligible stays false even when the hardware
        // profile reports local GPU memory.
        if (entry.RequiredGpuMemoryBytes == 0)
        {
            return new LocalModelRuntimeOffloadPlan
            {
                Mode = LocalModelRuntimeOffloadMode.CpuOnly,
                CpuFallbackAllowed = true,
                RequiredGpuMemoryBytes = 0,
                LocalGpuMemoryBytes = entry.LocalGpuMemoryBytes,
                HardwareProfileSource = entry.HardwareProfileSource,
                Findings =
                [
                    "Runtime compatibility: CPU runtime path accepted; the verified sidecar declares no required GPU memory."
                ]
            };
        }

        // Equality counts as enough: required 8000 and local 8000 is eligible. CPU fallback stays
        // allowed, so GPU is optional here.
        if (entry.LocalGpuMemoryBytes >= entry.RequiredGpuMemoryBytes)
        {
            return new LocalModelRuntimeOffloadPlan
            {
                Mode = LocalModelRuntimeOffloadMode.GpuEligible,
                CpuFallbackAllowed = true,
                GpuEligible = true,
                GpuMemoryRequired = true,
                RequiredGpuMemoryBytes = entry.RequiredGpuMemoryBytes,
                LocalGpuMemoryBytes = entry.LocalGpuMemoryBytes,
                HardwareProfileSource = entry.HardwareProfileSource,
                Findings =
                [
                    "Runtime compatibility: GPU offload eligible because verified local GPU memory satisfies the sidecar requirement."
                ]
            };
        }

        // Reached only when required is positive and exceeds local, for example required 8000 and
        // local 4000. Invariant culture keeps the numbers in the message the same regardless of
        // the current locale.
        return new LocalModelRuntimeOffloadPlan
        {
            Mode = LocalModelRuntimeOffloadMode.GpuRequiredNotSatisfied,
            CpuFallbackAllowed = false,
            GpuMemoryRequired = true,
            RequiredGpuMemoryBytes = entry.RequiredGpuMemoryBytes,
            LocalGpuMemoryBytes = entry.LocalGpuMemoryBytes,
            HardwareProfileSource = entry.HardwareProfileSource,
            BlocksRuntimeReadiness = true,
            Findings =
            [
                $"Runtime blocked: verified sidecar requires {entry.RequiredGpuMemoryBytes.ToString(CultureInfo.InvariantCulture)} GPU memory byte(s), but the stored hardware profile reports {entry.LocalGpuMemoryBytes.ToString(CultureInfo.InvariantCulture)}."
            ]
        };
    }

    public LocalModelRuntimeOffloadPlan ApplyPreference(LocalModelRuntimeOffloadPreference preference)
    {
        // Copies the list so the current plan's Findings are left untouched; only the returned
        // copy gets the new message.
        var findings = Findings.ToList();
        switch (preference)
        {
            case LocalModelRuntimeOffloadPreference.Auto:
                findings.Add("Runtime offload preference: Auto accepts verified CPU-only and verified GPU-eligible compatibility evidence.");
                return this with
                {
                    Preference = preference,
                    Findings = findings
                };
            case LocalModelRuntimeOffloadPreference.CpuOnly:
                // CPU-only changes neither BlocksRuntimeReadiness nor CpuFallbackAllowed. A
                // blocked plan stays blocked, and only the selectors are cleared.
                findings.Add(BlocksRuntimeReadiness
                    ? "Runtime offload preference: CPU-only cannot override blocked hardware evidence."
                    : "Runtime offload preference: CPU-only selected; GPU offload will not be requested.");
                return this with
                {
                    Preference = preference,
                    PreferredBackendId = string.Empty,
                    PreferredDeviceId = string.Empty,
                    Findings = findings
                };
            case LocalModelRuntimeOffloadPreference.GpuPreferred:
                // A blocked plan stays blocked. Fallback is forced off even though the preference
                // would otherwise keep it.
                if (BlocksRuntimeReadiness)
                {
                    findings.Add("Runtime offload preference: GPU-preferred cannot override blocked hardware evidence; CPU fallback remains unavailable while readiness is blocked.");
                    return this with
                    {
                        Preference = preference,
                        CpuFallbackAllowed = false,
                        Findings = findings
                    };
                }

                findings.Add(GpuEligible
                    ? "Runtime offload preference: GPU-preferred will request a GPU worker path while preserving CPU fallback."
                    : "Runtime offload preference: GPU-preferred will request GPU when available while preserving CPU fallback for this verified CPU-compatible model.");
                // Mode is untouched. Fallback is turned on even if a caller had cleared it on an
                // unblocked plan.
                return this with
                {
                    Preference = preference,
                    CpuFallbackAllowed = true,
                    Findings = findings
                };
            case LocalModelRuntimeOffloadPreference.GpuRequired:
                // Needs both conditions. A CpuOnly-mode plan has GpuEligible false, so it becomes
                // blocked here although it was ready before.
                if (GpuEligible && !BlocksRuntimeReadiness)
                {
                    findings.Add("Runtime offload preference: GPU-required is satisfied by verified GPU eligibility evidence.");
                    return this with
                    {
                        Preference = preference,
                        CpuFallbackAllowed = false,
                        Findings = findings
                    };
                }

                findings.Add("Runtime blocked: GPU-required preference needs verified GPU eligibility evidence before worker start.");
                return this with
                {
                    Preference = preference,
                    CpuFallbackAllowed = false,
                    BlocksRuntimeReadiness = true,
                    Findings = findings
                };
            // Catches values outside the named members, such as an integer cast to the enum.
            // GpuEligible is also cleared.
            default:
                findings.Add("Runtime blocked: runtime offload preference value is unsupported.");
                return this with
                {
                    Preference = preference,
                    CpuFallbackAllowed = false,
                    GpuEligible = false,
                    BlocksRuntimeReadiness = true,
                    Findings = findings
                };
        }
    }

    public LocalModelRuntimeOffloadPlan ApplyBackendDeviceSelection(LocalModelRuntimeBackendDeviceSelection? selection)
    {
        var findings = Findings.ToList();
        // Null is treated as the Empty selection and goes through the same validation with the
        // same label.
        var evidence = (selection ?? LocalModelRuntimeBackendDeviceSelection.Empty)
            .Validate("Runtime backend/device selection");
        findings.AddRange(evidence.Findings);

        // A rejected selection blocks readiness, turns off fallback and drops any earlier
        // selectors. Its own findings are already merged above.
        if (!evidence.IsAccepted)
        {
            return this with
            {
                CpuFallbackAllowed = false,
                BlocksRuntimeReadiness = true,
                PreferredBackendId = string.Empty,
                PreferredDeviceId = string.Empty,
                Findings = findings.Distinct(StringComparer.Ordinal).ToList()
            };
        }

        // With neither a backend nor a device chosen, any earlier selectors are cleared and
        // automatic selection is kept.
        if (!evidence.Selection.HasBackendSelection && !evidence.Selection.HasDeviceSelection)
        {
            findings.Add("Runtime backend/device selection: automatic backend selection remains active for worker handoff.");
            return this with
            {
                PreferredBackendId = string.Empty,
                PreferredDeviceId = string.Empty,
                Findings = findings.Distinct(StringComparer.Ordinal).ToList()
            };
        }

        // Depends on Preference set by ApplyPreference. Selectors are cleared even though
        // validation accepted them.
        if (Preference == LocalModelRuntimeOffloadPreference.CpuOnly)
        {
            findings.Add("Runtime backend/device selection: CPU-only preference cleared backend and device selectors before worker handoff.");
            return this with
            {
                PreferredBackendId = string.Empty,
                PreferredDeviceId = string.Empty,
                Findings = findings.Distinct(StringComparer.Ordinal).ToList()
            };
        }

        // The accepted values are copied as validated, including an empty device ID when only a
        // backend was chosen.
        findings.Add($"Runtime backend/device selection: preferred backend ID '{evidence.Selection.PreferredBackendId}' accepted for worker handoff.");
        if (evidence.Selection.HasDeviceSelection)
        {
            findings.Add($"Runtime backend/device selection: preferred device ID '{evidence.Selection.PreferredDeviceId}' accepted for worker handoff.");
        }

        return this with
        {
            PreferredBackendId = evidence.Selection.PreferredBackendId,
            PreferredDeviceId = evidence.Selection.PreferredDeviceId,
            Findings = findings.Distinct(StringComparer.Ordinal).ToList()
        };
    }

    /// <summary>
    /// Uses the record's member printer. A space is appended only when it wrote members, giving
    /// output like "LocalModelRuntimeOffloadPlan { Preference = Auto, ... }".
    /// </summary>
    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.Append("LocalModelRuntimeOffloadPlan");
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }
}
