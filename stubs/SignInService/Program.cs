// Stand-in for the Zalbevan sign-in service (Azure AD B2C style): serves the two endpoints that MSAL
// calls and signs in the user that login_hint names in users.json, with unsigned tokens.
using System.Buffers.Text;
using System.Text;
using System.Text.Json.Nodes;

var users = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "users.json")));
var app = WebApplication.Create(args);

static string Encode(string json) => Base64Url.EncodeToString(Encoding.UTF8.GetBytes(json));

// The page a browser auto-submits to redirect_uri: the code, or access_denied for an unknown user.
app.MapGet("/tfp/{tenant}/{policy}/oauth2/v2.0/authorize", (HttpRequest request) =>
{
    var query = request.Query;
    var login = query["login_hint"].ToString();
    var fields = users[login] != null ? $"<input name=\"code\" value=\"{login}\">" :
        $"<input name=\"error\" value=\"access_denied\"><input name=\"error_description\" value=\"No user '{login}'.\">";
    return Results.Content($"<form method=\"post\" action=\"{query["redirect_uri"]}\">{fields}" +
        $"<input name=\"state\" value=\"{query["state"]}\"></form>" +
        "<script>document.forms[0].submit()</script>", "text/html");
});

// Both the code and the refresh token are the user's login name.
app.MapPost("/tfp/{tenant}/{policy}/oauth2/v2.0/token", async (HttpRequest request, string tenant) =>
{
    var form = await request.ReadFormAsync();
    var login = form[form["grant_type"] == "refresh_token" ? "refresh_token" : "code"].ToString();
    var user = users[login];
    if (user == null)
    {
        return Results.Json(new { error = "invalid_grant" }, statusCode: 400);
    }

    return Results.Json(new
    {
        token_type = "Bearer",
        access_token = Guid.NewGuid().ToString("N"),
        refresh_token = login,
        id_token = Encode("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." + Encode(user.ToJsonString()) + ".",
        expires_in = 3600,
        scope = form["scope"].ToString(),
        client_info = Encode(new JsonObject { ["uid"] = user["sub"].ToString(), ["utid"] = tenant }.ToJsonString()),
    });
});

app.Run();
