/*
 * Two sites with explicit values. GaldeVos, 0, is the default.
 */
namespace GaldeVo.Connect.Core.Domain;

public enum SharedAccountInfrastructureSite
{
    GaldeVos = 0,
    DorteRio = 1,
}
