// Stand-in for the shared-account status endpoint: `dotnet run --project stubs/SharedAccounts -- --urls http://127.0.0.1:5083 [--SharedAccounts:ConnectionString=...] [--Mailgun:ApiKey=...]`.
GaldeVo.Connect.Stubs.SharedAccounts.SharedAccountsServer.Create(args).Run();
