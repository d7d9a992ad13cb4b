using System.Buffers.Binary;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;
