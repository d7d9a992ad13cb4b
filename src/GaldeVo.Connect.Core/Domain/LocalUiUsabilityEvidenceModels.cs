using System.Text.Json.Serialization;

namespace GaldeVo.Connect.Core.Domain;

#pragma warning restore CS0618
