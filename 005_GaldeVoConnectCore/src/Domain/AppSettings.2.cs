using System.Text.Json;

namespace GaldeVo.Connect.Core.Domain;
