// Stand-in for the APM metrics intake: POST takes NDJSON events and keeps them (401 for a bearer token other than the
// one the network configuration hands out, 400 for another content type); GET gives them back as NDJSON.
namespace Welletec.Stubs.CloudServer
{
    public static class ApmRoutes
    {
        public static void Map(WebApplication app)
        {
            app.MapPost("/apm/intake/v2/events", async (HttpRequest request, ServerState state) =>
            {
                var token = Auth.Token(request);
                if (token != null && token != ConfigRoutes.ApmAuthToken)
                {
                    return CloudServerApp.Error(401, 401, "Unknown APM token");
                }

                if (request.ContentType?.StartsWith("application/x-ndjson", StringComparison.OrdinalIgnoreCase) != true)
                {
                    return CloudServerApp.Error(400, 400, "Content type must be application/x-ndjson");
                }

                using var reader = new StreamReader(request.Body);
                var body = await reader.ReadToEndAsync();
                var lines = body.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                foreach (var line in lines)
                {
                    try
                    {
                        System.Text.Json.JsonDocument.Parse(line).Dispose();
                    }
                    catch (System.Text.Json.JsonException)
                    {
                        return CloudServerApp.Error(400, 400, "Each line must be a JSON object");
                    }
                }

                lock (state.Sync)
                {
                    state.ApmEvents.AddRange(lines);
                }

                return Results.Accepted();
            });

            app.MapGet("/apm/intake/v2/events", (ServerState state) =>
            {
                lock (state.Sync)
                {
                    return Results.Text(string.Join("\n", state.ApmEvents) + (state.ApmEvents.Count > 0 ? "\n" : string.Empty), "application/x-ndjson");
                }
            });
        }
    }
}
