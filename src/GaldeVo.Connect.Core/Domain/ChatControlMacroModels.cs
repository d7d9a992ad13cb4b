using System.Text.Json.Serialization;

namespace GaldeVo.Connect.Core.Domain;
