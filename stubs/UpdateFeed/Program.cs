// Stand-in for the desktop release feed: `dotnet run --project stubs/UpdateFeed -- --urls http://127.0.0.1:5084 --Releases=<folder with GaldeVo.Connect_<version>_x64.msix files>`.
GaldeVo.Connect.Stubs.UpdateFeed.UpdateFeedServer.Create(args).Run();
