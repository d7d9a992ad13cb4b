// Stand-in for MemoryEndpoints.com: `dotnet run --project stubs/MemoryEndpoints -- --urls http://127.0.0.1:5082 --Workspaces:<workspace-id>=<workspace-key>`.
GaldeVo.Connect.Stubs.MemoryEndpoints.MemoryEndpointsServer.Create(args).Run();
