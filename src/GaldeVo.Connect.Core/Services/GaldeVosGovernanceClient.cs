using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;
