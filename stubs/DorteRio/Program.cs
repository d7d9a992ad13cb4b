// Stand-in for the DorteRio.com connect broker: `dotnet run --project stubs/DorteRio -- --urls http://127.0.0.1:5081`.
GaldeVo.Connect.Stubs.DorteRio.DorteRioServer.Create(args).Run();
