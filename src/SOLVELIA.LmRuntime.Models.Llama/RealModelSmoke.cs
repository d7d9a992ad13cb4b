using System.ComponentModel.DataAnnotations;
using SOLVELIA.LmRuntime.Gguf;
using SOLVELIA.LmRuntime.Tensors;

/// <summary>
/// Declares the public Llama model runtime surface.
/// </summary>
/// <remarks>
/// This contract is part of the Llama surface.
/// </remarks>
namespace SOLVELIA.LmRuntime.Models.Llama;

/// <summary>
/// One step of a smoke run against a real model file, whose evidence is recorded under
/// EvidenceName.
/// </summary>
internal interface IRealModelSmokeStage
{
    [Display(Name = "Stage")]
    RealModelSmokeStage Stage { get; }
    [Display(Name = "Evidence Name")]
    string EvidenceName { get; }
    void Execute(RealModelSmokeExecution execution);
}

/// <summary>
/// Stages are listed in order of increasing depth, from parsing the file alone up to decoding a
/// single token.
/// </summary>
public enum RealModelSmokeStage
{
    ParseOnly,
    Tokenizer,
    TensorBinding,
    OneToken,
}
