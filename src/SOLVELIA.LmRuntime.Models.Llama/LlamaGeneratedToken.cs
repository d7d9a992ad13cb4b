/*
 * Immutable record of one generated token: its sequence number, vocabulary id and the logit that
 * selected it, checked when constructed.
 */
using System.ComponentModel.DataAnnotations;
namespace SOLVELIA.LmRuntime.Models.Llama;
public readonly record struct LlamaGeneratedToken
{
    public LlamaGeneratedToken(int sequence,int tokenId,float selectedLogit)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(sequence); ArgumentOutOfRangeException.ThrowIfNegative(tokenId);
        // Only NaN is rejected, so infinite logits such as negative infinity are accepted and
        // stored as given.
        if(float.IsNaN(selectedLogit)) throw new ArgumentOutOfRangeException(nameof(selectedLogit),"A generated-token observation cannot contain a NaN selected logit.");
        Sequence=sequence; TokenId=tokenId; SelectedLogit=selectedLogit;
    }
    [Display(Name="Sequence")] public int Sequence { get; }
    [Display(Name="Token Identifier")] public int TokenId { get; }
    [Display(Name="Selected Logit")] public float SelectedLogit { get; }
}
