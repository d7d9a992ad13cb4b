#:project GaldeVo.Connect.Tests/GaldeVo.Connect.Tests.csproj
#:property PublishAot=false
// Writes the tests' tiny GGUF Llama (tokens <unk>, A, B, C) to the path in the first argument and
// prints one worker request line for it with the prompt in the second argument ("user: AB" when
// left out), ready to pipe into GaldeVo.Connect.GgufWorker.
using System.Text.Json;

var worker = Type.GetType("GaldeVo.Connect.Tests.GgufWorker.GgufWorkerProcess, GaldeVo.Connect.Tests", throwOnError: true)!;
var model = worker.GetMethod("WriteModel")!.Invoke(null, [Path.GetFullPath(args[0])])!;
var request = worker.GetMethod("Request")!.Invoke(null, [model, args.Length > 1 ? args[1] : "user: AB"]);
Console.WriteLine(JsonSerializer.Serialize(request, (JsonSerializerOptions)worker.GetField("Json")!.GetValue(null)!));
