/*
 * Declares a synchronous parse of an activation URI string into a parse result.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface IProtocolActivationParser
{
    ProtocolActivationParseResult Parse(string activationUri);
}
