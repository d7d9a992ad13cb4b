using GaldeVo.Connect.Core.Domain;
using Microsoft.Data.Sqlite;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GaldeVo.Connect.Core.Services;
