namespace GaldeVo.Connect.Core.Domain;
