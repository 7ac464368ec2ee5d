// Stand-in for the token (ATP OAuth) service. Sign-in is a plain stand-in: the token request names a user and
// gets a session for that user (new access and refresh tokens); no password or identity provider is involved.
namespace Welletec.Stubs.CloudServer
{
    public static class AtpRoutes
    {
        public record TokenRequest(string grant_type, string user_id, string refresh_token);

        public static void Map(WebApplication app)
        {
            app.MapPost("/atp/token", (TokenRequest body, HttpRequest request, ServerState state) =>
            {
                if (string.IsNullOrWhiteSpace(body?.user_id))
                {
                    return CloudServerApp.Error(400, 1001, "user_id is required");
                }

                lock (state.Sync)
                {
                    state.GetOrCreateAccount(body.user_id);
                    return Results.Json(new
                    {
                        access_token = state.IssueToken("dv", body.user_id),
                        refresh_token = state.IssueToken("rt", body.user_id),
                        locationuri = CloudServerApp.BaseUrl(request),
                        user_identifier = body.user_id,
                        expires_in = 3600
                    });
                }
            });

            app.MapDelete("/atp/sessions/current", (HttpRequest request, ServerState state) =>
            {
                var token = Auth.Token(request);
                lock (state.Sync)
                {
                    return token != null && state.TokenOwners.Remove(token)
                        ? Results.NoContent()
                        : CloudServerApp.Error(401, 401, "Unknown session");
                }
            });
        }
    }

    /// <summary>Reads the bearer token of a request and the user it was issued to.</summary>
    public static class Auth
    {
        public static string Token(HttpRequest request)
        {
            var header = request.Headers.Authorization.ToString();
            return header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : null;
        }

        public static IResult Unauthorized() => CloudServerApp.Error(401, 401, "Missing or unknown token");
    }
}
