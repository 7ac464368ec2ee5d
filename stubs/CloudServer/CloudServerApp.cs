// Stand-in for the service's servers (network configuration, token/session, account, plans, invites,
// e-mail capture, user preferences, digital vault storage and backtrack, APM metrics intake, update download).
// Every answer comes from the in-memory state in ServerState; nothing is canned. Sign-in is a plain stand-in:
// a session is granted to the user named in the token request. Plans that cost money answer 402 (unpaid).
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Welletec.Stubs.CloudServer
{
    /// <summary>Builds the stand-in server; tests call <see cref="Build"/> and start it on 127.0.0.1 with a free port.</summary>
    public static class CloudServerApp
    {
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Services.AddSingleton(new ServerState());
            builder.Services.ConfigureHttpJsonOptions(o =>
            {
                o.SerializerOptions.PropertyNamingPolicy = JsonNamingPolicy.CamelCase;
                o.SerializerOptions.Converters.Add(new JsonStringEnumConverter());
            });
            var app = builder.Build();

            // The page the client's network check loads when its setting names this server.
            app.MapGet("/", () => Results.Content("<html><body>Cloud server stand-in</body></html>", "text/html"));
            ConfigRoutes.Map(app);
            AtpRoutes.Map(app);
            NabRoutes.Map(app);
            VaultRoutes.Map(app);
            ApmRoutes.Map(app);
            return app;
        }

        /// <summary>The base URL the client reached this server with (scheme and host of the request).</summary>
        public static string BaseUrl(HttpRequest request) => $"{request.Scheme}://{request.Host}";

        public static IResult Error(int status, int code, string message) =>
            Results.Json(new { code, message }, statusCode: status);
    }
}
