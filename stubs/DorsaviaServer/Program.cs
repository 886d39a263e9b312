// Stand-in for the Dorsavia Enterprise identity and licensing service.
// Signs in the user named in its settings (OIDC authorization code with PKCE, RS256 id_tokens) and,
// as a licence server stand-in, refuses every checkout: it holds no licences and grants no lease.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

// Builds one ASP.NET Core app whose handlers share two things: an RSA key made anew at each start,
// and three in-memory dictionaries holding authorization codes, access tokens and refresh tokens.
// The token endpoint removes a code when it is redeemed and checks the client id, redirect_uri and
// S256 code_verifier before it issues tokens. A refresh hands back the same refresh token with a
// new access token and id_token. Nothing is persisted, so every code, token and key is lost on
// restart, and id_tokens from an earlier run then fail the signature check. The licensing and
// entitlement endpoints accept only an Authorization: IdToken header that is validated against
// that key, with the issuer taken from the request's scheme and host.
var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
var app = builder.Build();
var config = app.Configuration;

var rsa = RSA.Create(2048);
var key = new RsaSecurityKey(rsa) { KeyId = Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant() };
var signing = new SigningCredentials(key, SecurityAlgorithms.RsaSha256);
var handler = new JsonWebTokenHandler();

var codes = new ConcurrentDictionary<string, Code>();
var accessTokens = new ConcurrentDictionary<string, Grant>();
var refreshTokens = new ConcurrentDictionary<string, Grant>();

string Base(HttpRequest r) => $"{r.Scheme}://{r.Host}";
string Random() => Base64UrlEncoder.Encode(RandomNumberGenerator.GetBytes(32));
string Sha256Url(string s) => Base64UrlEncoder.Encode(SHA256.HashData(Encoding.ASCII.GetBytes(s)));
int Lifetime() => config.GetValue("TokenLifetimeSeconds", 3600);
string Subject() => config["User:Subject"] ?? "user";
Dictionary<string, object> UserClaims()
{
    string given = config["User:GivenName"] ?? "", family = config["User:FamilyName"] ?? "";
    return new()
    {
        ["sub"] = Subject(), ["name"] = $"{given} {family}".Trim(),
        ["given_name"] = given, ["family_name"] = family, ["email"] = config["User:Email"] ?? "",
    };
}
IResult TokenError(string error, string description) =>
    Results.Json(new Dictionary<string, string> { ["error"] = error, ["error_description"] = description }, statusCode: 400);
IResult ApiError(int status, string key, string message, string technical) =>
    Results.Json(new Dictionary<string, string>
    {
        ["error_message"] = message, ["error_key"] = key, ["error_code"] = status.ToString(), ["error_technical"] = technical,
    }, statusCode: status);

IResult Issue(HttpRequest req, string clientId, string scope, string? nonce, string refreshToken)
{
    var now = DateTime.UtcNow;
    var expires = now.AddSeconds(Lifetime());
    var accessToken = Random();
    accessTokens[accessToken] = new Grant(clientId, scope, expires);
    var claims = UserClaims();
    claims["at_hash"] = Base64UrlEncoder.Encode(SHA256.HashData(Encoding.ASCII.GetBytes(accessToken))[..16]);
    if (nonce != null) claims["nonce"] = nonce;
    var idToken = handler.CreateToken(new SecurityTokenDescriptor
    {
        Issuer = Base(req), Audience = clientId, IssuedAt = now, NotBefore = now, Expires = expires,
        Claims = claims, SigningCredentials = signing,
    });
    return Results.Json(new Dictionary<string, object>
    {
        ["access_token"] = accessToken, ["id_token"] = idToken, ["refresh_token"] = refreshToken,
        ["token_type"] = "Bearer", ["expires_in"] = Lifetime(), ["scope"] = scope,
    });
}

// The aud of a valid id_token issued here, or null.
async Task<string?> Caller(HttpRequest req)
{
    var header = req.Headers.Authorization.ToString();
    if (!header.StartsWith("IdToken ", StringComparison.Ordinal)) return null;
    var result = await handler.ValidateTokenAsync(header["IdToken ".Length..].Trim(), new TokenValidationParameters
    {
        ValidIssuer = Base(req), ValidateAudience = false, IssuerSigningKey = key, ClockSkew = TimeSpan.Zero,
    });
    return result.IsValid ? ((JsonWebToken)result.SecurityToken).Audiences.FirstOrDefault() ?? "" : null;
}
IResult Unauthorized() => ApiError(401, "unauthorized", "Sign in to use this service",
    "An Authorization: IdToken header with an id_token issued by this service is required");

app.MapGet("/.well-known/openid-configuration", (HttpRequest req) =>
{
    var b = Base(req);
    return Results.Json(new Dictionary<string, object>
    {
        ["issuer"] = b, ["authorization_endpoint"] = $"{b}/oauth2/authorize", ["token_endpoint"] = $"{b}/oauth2/token",
        ["userinfo_endpoint"] = $"{b}/oauth2/userinfo", ["jwks_uri"] = $"{b}/.well-known/jwks.json",
        ["end_session_endpoint"] = $"{b}/oauth2/logout",
        ["response_types_supported"] = new[] { "code" }, ["subject_types_supported"] = new[] { "public" },
        ["id_token_signing_alg_values_supported"] = new[] { "RS256" }, ["code_challenge_methods_supported"] = new[] { "S256" },
        ["grant_types_supported"] = new[] { "authorization_code", "refresh_token" },
    });
});

app.MapGet("/.well-known/jwks.json", () =>
{
    var p = rsa.ExportParameters(false);
    return Results.Json(new { keys = new[] { new Dictionary<string, string>
    {
        ["kid"] = key.KeyId, ["kty"] = "RSA", ["use"] = "sig", ["alg"] = "RS256",
        ["n"] = Base64UrlEncoder.Encode(p.Modulus), ["e"] = Base64UrlEncoder.Encode(p.Exponent),
    } } });
});

// No login page: the configured user counts as already signed in.
app.MapGet("/oauth2/authorize", (HttpRequest req) =>
{
    var q = req.Query;
    string redirectUri = q["redirect_uri"].ToString(), state = q["state"].ToString();
    if (redirectUri.Length == 0) return Results.BadRequest("redirect_uri is required");
    var reply = new Dictionary<string, string?>();
    if (q["code_challenge"].ToString().Length == 0 || q["code_challenge_method"] != "S256")
    {
        reply["error"] = "invalid_request";
        reply["error_description"] = "PKCE with code_challenge_method S256 is required";
    }
    else
    {
        var code = Random();
        codes[code] = new Code(q["client_id"].ToString(), redirectUri, q["nonce"], q["code_challenge"].ToString(), q["scope"].ToString());
        reply["code"] = code;
    }
    if (state.Length > 0) reply["state"] = state;
    return Results.Redirect(QueryHelpers.AddQueryString(redirectUri, reply));
});

app.MapPost("/oauth2/token", async (HttpRequest req) =>
{
    if (!req.HasFormContentType) return TokenError("invalid_request", "A form body is required");
    var f = await req.ReadFormAsync();
    var clientId = f["client_id"].ToString();
    var basic = req.Headers.Authorization.ToString();
    if (clientId.Length == 0 && basic.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
    {
        try { clientId = Uri.UnescapeDataString(Encoding.UTF8.GetString(Convert.FromBase64String(basic[6..].Trim())).Split(':')[0]); }
        catch (FormatException) { }
    }
    switch (f["grant_type"].ToString())
    {
        case "authorization_code":
            if (!codes.TryRemove(f["code"].ToString(), out var c)) return TokenError("invalid_grant", "Unknown or used code");
            if (c.ClientId != clientId) return TokenError("invalid_grant", "client_id does not match the code");
            if (c.RedirectUri != f["redirect_uri"]) return TokenError("invalid_grant", "redirect_uri does not match the code");
            if (Sha256Url(f["code_verifier"].ToString()) != c.Challenge) return TokenError("invalid_grant", "code_verifier does not match code_challenge");
            var refresh = Random();
            refreshTokens[refresh] = new Grant(clientId, c.Scope, DateTime.MaxValue);
            return Issue(req, clientId, c.Scope, c.Nonce, refresh);
        case "refresh_token":
            var token = f["refresh_token"].ToString();
            if (!refreshTokens.TryGetValue(token, out var g)) return TokenError("invalid_grant", "Unknown refresh_token");
            if (g.ClientId != clientId) return TokenError("invalid_grant", "client_id does not match the refresh_token");
            return Issue(req, clientId, g.Scope, null, token);
        default:
            return TokenError("unsupported_grant_type", "grant_type must be authorization_code or refresh_token");
    }
});

app.MapGet("/oauth2/userinfo", (HttpRequest req) =>
{
    var header = req.Headers.Authorization.ToString();
    return header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
        && accessTokens.TryGetValue(header[7..].Trim(), out var g) && g.Expires > DateTime.UtcNow
        ? Results.Json(UserClaims()) : Results.Unauthorized();
});

const string SignedOut = "<!DOCTYPE html><html><head><title>Signed out</title></head><body><p>You are signed out.</p></body></html>";
app.MapGet("/oauth2/logout", (string? client_id, string? post_logout_redirect_uri) =>
{
    foreach (var tokens in new[] { accessTokens, refreshTokens })
        foreach (var t in tokens.Where(t => string.IsNullOrEmpty(client_id) || t.Value.ClientId == client_id).ToList())
            tokens.TryRemove(t.Key, out _);
    return string.IsNullOrEmpty(post_logout_redirect_uri)
        ? Results.Content(SignedOut, "text/html") : Results.Redirect(post_logout_redirect_uri);
});
app.MapGet("/user/logout", () => Results.Content(SignedOut, "text/html"));

// Licensing: every id_token-authorised request is answered with a refusal; no lease is ever made.
app.MapPost("/api/licensing/v1/checkout", async (HttpRequest req, string? hardwareId) =>
{
    if (await Caller(req) == null) return Unauthorized();
    if (string.IsNullOrEmpty(hardwareId)) return ApiError(400, "bad_request", "hardwareId is required", "Query parameter hardwareId is missing");
    List<JsonElement>? items;
    try { items = await req.ReadFromJsonAsync<List<JsonElement>>(); }
    catch (JsonException ex) { return ApiError(400, "bad_request", "The body must be a JSON array of licensed items", ex.Message); }
    return Results.Json((items ?? new()).Select(i =>
    {
        var name = i.ValueKind == JsonValueKind.Object && i.TryGetProperty("licensedItemName", out var n) ? n.ToString() : "";
        return new Refusal(name, $"No licence for {name} is available to this user", "license_not_available", "403",
            $"This service holds no licences; {name} was not checked out for hardware {hardwareId}");
    }));
});

app.MapPost("/api/licensing/v1/release", async (HttpRequest req, string? hardwareId) =>
{
    if (await Caller(req) == null) return Unauthorized();
    if (string.IsNullOrEmpty(hardwareId)) return ApiError(400, "bad_request", "hardwareId is required", "Query parameter hardwareId is missing");
    List<string>? leases;
    try { leases = await req.ReadFromJsonAsync<List<string>>(); }
    catch (JsonException ex) { return ApiError(400, "bad_request", "The body must be a JSON array of lease ids", ex.Message); }
    return Results.Json((leases ?? new()).Select(id => new Refusal(id, $"Lease {id} was not granted by this service", "lease_not_found", "404",
        "This service grants no leases, so it has none to release")));
});

// The query parameters (licensedItemName, ownerOrganizationId, includeEffectiveModel,
// includeAggregatedLicensedItems, onlyValidLicenses) are accepted; the answer is always empty.
app.MapGet("/api/entitlement/v1/users/{userId}/licenses", async (HttpRequest req, string userId) =>
    await Caller(req) == null ? Unauthorized()
    : userId == "me" || userId == Subject() ? Results.Json(Array.Empty<object>())
    : ApiError(404, "not_found", $"User {userId} is not known", "Known user ids: me and the signed-in user's subject"));

app.MapGet("/api/entitlement/v1/clients/{clientId}/licenses", async (HttpRequest req, string clientId) =>
    await Caller(req) is not { } aud ? Unauthorized()
    : clientId == "this" || clientId == aud ? Results.Json(Array.Empty<object>())
    : ApiError(404, "not_found", $"Client {clientId} is not known", "Known client ids: this and the id_token's audience"));

app.Run();

record Code(string ClientId, string RedirectUri, string? Nonce, string Challenge, string Scope);
record Grant(string ClientId, string Scope, DateTime Expires);
record Refusal(string FailedItem, string ErrorMessage, string ErrorKey, string ErrorCode, string ErrorTechnical);
