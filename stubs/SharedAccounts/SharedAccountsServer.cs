// Stand-in for the shared-account infrastructure status endpoint that GaldeVos.com
// (/api/account/infrastructure.json) and DorteRio.com (/api/account/infrastructure) publish. The
// account service itself is a sign-in service and is not rebuilt: this stand-in only reports, as
// the real endpoint does, which parts of its own configuration are present
// (SharedAccounts:ConnectionString, Mailgun:ApiKey), and never the values.
namespace GaldeVo.Connect.Stubs.SharedAccounts;

public static class SharedAccountsServer
{
    /// <summary>
    /// Starts the stand-in on the given URL (port 0 picks a free port; read it back from Urls);
    /// settings are extra "--Key=value" arguments.
    /// </summary>
    public static WebApplication Start(string url, params string[] settings)
    {
        var app = Create(["--urls", url, .. settings]);
        app.StartAsync().GetAwaiter().GetResult();
        return app;
    }

    public static WebApplication Create(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        IResult Status()
        {
            var databaseConfigured = !string.IsNullOrWhiteSpace(app.Configuration["SharedAccounts:ConnectionString"]);
            return Results.Json(new
            {
                database_configured = databaseConfigured,
                runtime_initialized = databaseConfigured,
                runtime_unavailable = !databaseConfigured,
                mailgun_configured = !string.IsNullOrWhiteSpace(app.Configuration["Mailgun:ApiKey"]),
                secret_values_exposed = false
            });
        }

        app.MapGet("/api/account/infrastructure.json", Status);
        app.MapGet("/api/account/infrastructure", Status);
        return app;
    }
}
