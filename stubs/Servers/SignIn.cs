// Stand-in for an Azure AD B2C sign-in portal (a sign-in service: not rebuilt). It serves the
// authorization code flow with PKCE for the one user it was started with: the authorize page
// carrying SETTINGS, SelfAsserted, confirmed and its redirect, and the token endpoint with the
// authorization_code and refresh_token grants. Its tokens are JWTs signed with a key made at start.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Stubs
{
    public static class SignIn
    {
        private class Transaction
        {
            public string state, challenge, redirect, csrf;
            public bool asserted;
        }

        public static WebApplication Start(int port, string username, string password, Action<string> log)
        {
            var transactions = new ConcurrentDictionary<string, Transaction>();
            var codes = new ConcurrentDictionary<string, Transaction>();
            var refreshTokens = new ConcurrentDictionary<string, string>();
            byte[] key = RandomNumberGenerator.GetBytes(32);
            return Servers.Start(port, log, app =>
            {
                app.MapGet("/{tenant}/{policy}/oauth2/v2.0/authorize", (HttpContext context, string tenant, string policy) =>
                {
                    var query = context.Request.Query;
                    var transaction = new Transaction { state = query["state"], challenge = query["code_challenge"], redirect = query["redirect_uri"], csrf = Servers.random() };
                    string tx = "StateProperties=" + Servers.random();
                    transactions[tx] = transaction;
                    context.Response.Cookies.Append("x-ms-cpim-trans", tx);
                    string settings = JsonSerializer.Serialize(new { csrf = transaction.csrf, transId = tx, hosts = new { tenant = "/" + tenant + "/" + policy + "/", policy }, api = "CombinedSigninAndSignup" });
                    return Results.Content("<html><script>var SETTINGS = " + settings + ";</script></html>", "text/html");
                });
                // Both steps of a transaction need its cookie, so a client that drops cookies fails.
                Func<HttpContext, string, Transaction> find = (context, csrf) =>
                {
                    string tx = context.Request.Query["tx"];
                    return tx != null && context.Request.Cookies["x-ms-cpim-trans"] == tx && transactions.TryGetValue(tx, out var found) && found.csrf == csrf ? found : null;
                };
                app.MapPost("/{tenant}/{policy}/SelfAsserted", async (HttpContext context) =>
                {
                    var form = await context.Request.ReadFormAsync();
                    Transaction transaction = find(context, context.Request.Headers["X-CSRF-TOKEN"]);
                    if (transaction == null)
                        return Results.StatusCode(403);
                    if (form["signInName"] != username || form["password"] != password)
                        return Results.Text("{\"status\":\"400\",\"message\":\"Your password is incorrect.\"}", "application/json", null, 400);
                    transaction.asserted = true;
                    return Results.Text("{\"status\":\"200\"}", "application/json");
                });
                app.MapGet("/{tenant}/{policy}/api/{api}/confirmed", (HttpContext context) =>
                {
                    Transaction transaction = find(context, context.Request.Query["csrf_token"]);
                    if (transaction == null || !transaction.asserted)
                        return Results.StatusCode(403);
                    string code = Servers.random();
                    codes[code] = transaction;
                    return Results.Redirect(transaction.redirect + "?state=" + Uri.EscapeDataString(transaction.state) + "&code=" + code);
                });
                app.MapPost("/{tenant}/{policy}/oauth2/v2.0/token", async (HttpContext context) =>
                {
                    var form = await context.Request.ReadFormAsync();
                    string grant = form["grant_type"], user = null;
                    // The code grant checks only the code and its PKCE verifier, and the form's
                    // client_id is never read, whereas Azure AD B2C refuses a token request whose
                    // client_id does not match.
                    if (grant == "authorization_code" && codes.TryRemove(form["code"].ToString(), out var transaction)
                        && Servers.base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(form["code_verifier"].ToString()))) == transaction.challenge)
                        user = username;
                    if (grant == "refresh_token")
                        refreshTokens.TryRemove(form["refresh_token"].ToString(), out user);
                    log("token " + grant + (user == null ? " refused" : " granted"));
                    if (user == null)
                        return Results.Text("{\"error\":\"invalid_grant\"}", "application/json", null, 400);
                    string refresh = Servers.random();
                    refreshTokens[refresh] = user;
                    long expires = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 3600;
                    string claims = JsonSerializer.Serialize(new { exp = expires, sub = user, name = user, scp = form["scope"].ToString() });
                    return Results.Text(JsonSerializer.Serialize(new { access_token = jwt(claims, key), id_token = jwt(claims, key), refresh_token = refresh, expires_in = 3600, token_type = "Bearer" }), "application/json");
                });
            });
        }

        /// <summary>
        /// The key is made at start and handed to no one, so these tokens can't be checked, whereas
        /// Azure AD B2C signs with RS256 keys it publishes.
        /// </summary>
        private static string jwt(string claims, byte[] key)
        {
            string signed = Servers.base64Url(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}")) + "." + Servers.base64Url(Encoding.UTF8.GetBytes(claims));
            return signed + "." + Servers.base64Url(HMACSHA256.HashData(key, Encoding.ASCII.GetBytes(signed)));
        }
    }
}
