using System.Text.Json;
using System.Text.Json.Serialization;

namespace GaldeVo.Connect.Core.Domain;
