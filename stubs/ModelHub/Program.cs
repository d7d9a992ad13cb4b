// Stand-in for the public model hub, run on its own:
//   dotnet run --project stubs/ModelHub -- --urls http://127.0.0.1:5087 --models <folder of owner/name/files>
using GaldeVo.Connect.Stubs.ModelHub;

string Argument(string name, string fallback) =>
    args.SkipWhile(argument => argument != name).Skip(1).FirstOrDefault() ?? fallback;

var app = ModelHubServer.Start(Argument("--urls", "http://127.0.0.1:5087"), Argument("--models", Path.Combine(Environment.CurrentDirectory, "models")));
Console.WriteLine("Model hub stand-in listening on " + string.Join(", ", app.Urls));
app.WaitForShutdown();
