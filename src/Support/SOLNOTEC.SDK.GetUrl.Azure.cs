/*
 * Obtains and keeps renewed a bearer token from an Azure AD B2C policy by scripting its hosted
 * sign-in page. Link stores the credentials and an optional refresh token. access() then, under
 * one lock, returns the cached token while it is live, or else tries the refresh-token grant, or
 * else runs the full login. The login fetches the authorize page and reads its SETTINGS object,
 * posts the credentials, follows the confirmation redirect for a code, and redeems that code with
 * a PKCE verifier. Failures either arm a doubling backoff or lock login out for refusedMinutes.
 * Callbacks are queued while the lock is held and run only after access() releases it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// Azure AD B2C sign-in client (authorization code with PKCE) that keeps a
    /// token renewed and stops retrying for a while after rejected logins.
    /// </summary>
    public class SOLNOTECAzureB2C : IDisposable
    {
        /// <summary>
        /// Content type used for every form post and for the HTTP client's Link.
        /// </summary>
        public const string cForm = "application/x-www-form-urlencoded";

        private string pPageAgent = "Crestron SOLNOTEC X50N 1.0DEV1";
        public string pageAgent { get => pPageAgent; set => pPageAgent = value; }

        private int pTimeout = 20;
        public int timeout { get => pTimeout; set => pTimeout = value; }

        private readonly string pHost;
        private readonly string pAuthorizeUrl;
        private readonly string pTokenUrl;
        private readonly string pClientId;
        private readonly string pRedirectUri;
        private readonly string pScope;

        /// <summary>
        /// Guards the credentials, tokens, backoff, refusal and queue state. Link, access,
        /// clearRefusal, invalidate and claim all take it.
        /// </summary>
        private readonly object pLock = new object();
        private string pUsername = string.Empty;
        private string pPassword = string.Empty;

        private string pAccessToken = string.Empty;
        public string accessToken { get => pAccessToken; private set => pAccessToken = value; }

        private string pIdToken = string.Empty;
        public string idToken { get => pIdToken; private set => pIdToken = value; }

        private DateTime pExpires = DateTime.MinValue;
        public DateTime expires { get => pExpires; private set => pExpires = value; }

        private string pToken = string.Empty;
        public string token
        {
            get => pToken;
            private set => pToken = value;
        }

        private double pRefusedUntil; // Stopwatch seconds; 0 == not locked
        private double pLastRejected; // Stopwatch seconds of the last rejection
        private double pBackoffUntil; // Stopwatch seconds; 0 == no backoff in force
        private int pBackoffDelay;    // current backoff step in seconds; 0 == none
        private bool pBackoffQuiet;   // set when the login flow already armed backoff or a lock-out

        /// <summary>
        /// Minutes to stay refused (no network attempt) after rejected credentials.
        /// </summary>
        public int refusedMinutes = 15;

        /// <summary>
        /// Compares against the Stopwatch deadline without taking pLock.
        /// </summary>
        public bool isRefused { get => secondsNow() < pRefusedUntil; }

        public Action<string> onConsole;
        public Action<string, Exception> onException;

        /// <summary>
        /// One monotonic clock started at type load and shared by all instances. Refusal and
        /// backoff deadlines are seconds on it, so changes to the wall clock do not move them.
        /// </summary>
        private static readonly Stopwatch pClock = Stopwatch.StartNew();

        /// <summary>Raised with a description whenever a login or renewal fails.</summary>
        public Action<string> onError;

        /// <summary>Raised with the remembered token whenever it changes.</summary>
        public Action<string> onToken;

        /// <summary>
        /// Raised when the portal rejects the credentials, and again at most once a
        /// minute while the refusal lasts and access() keeps being called.
        /// </summary>
        public Action onInvalidLogin;

        /// <summary>
        /// Payload claims of the token last accepted by pApply; claim() reads them.
        /// </summary>
        private JObject pClaims = new JObject();

        /// <summary>
        /// Callbacks gathered while pLock is held. access() swaps in a fresh list and runs the old
        /// one after unlocking, so handlers never run under the lock.
        /// </summary>
        private List<Action> pQueue = new List<Action>();

        private static double secondsNow()
        {
            return pClock.Elapsed.TotalSeconds;
        }

        public SOLNOTECAzureB2C(string host, string tenant, string policy, string clientId, string redirectUri, string scope)
        {
            pHost = host;
            pAuthorizeUrl = "https://" + host + "/" + tenant + "/" + policy + "/oauth2/v2.0/authorize";
            pTokenUrl = "https://" + host + "/" + tenant + "/" + policy + "/oauth2/v2.0/token";
            pClientId = clientId;
            pRedirectUri = redirectUri;
            pScope = scope;
        }

        /// <summary>
        /// Clears only the access and id tokens. The refresh token, credentials and backoff state
        /// are left as they are.
        /// </summary>
        public void Dispose()
        {
            onConsole?.Invoke("Dispose");
            accessToken = string.Empty;
            idToken = string.Empty;
        }

        /// <summary>
        /// Links credentials and an optional remembered refresh token. Refusal,
        /// backoff and any cached tokens are cleared.
        /// </summary>
        public void Link(string username, string password, string saved = "")
        {
            onConsole?.Invoke(string.Format("Link {0} {1}", username, !string.IsNullOrEmpty(saved)));
            lock (pLock)
            {
                // Clearing the refusal first lets the new credentials try again at once.
                clearRefusalLocked();
                pUsername = (username ?? string.Empty).Trim();
                pPassword = password ?? string.Empty;
                pSaved = (saved ?? string.Empty).Trim();
                // Exposes the saved refresh token right away; onToken is not raised for it here.
                token = pSaved;
                accessToken = string.Empty;
                idToken = string.Empty;
                expires = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Returns a usable bearer token, renewing the cached one or logging in when
        /// needed; string.Empty when none could be obtained. Queued callbacks run
        /// after the lock is released.
        /// </summary>
        public string access()
        {
            onConsole?.Invoke("access()");            
            string bearer;
            List<Action> queue;
            lock (pLock)
            {
                // Any callbacks queued by pAccess are taken together with the result, before
                // another caller can add to the queue.
                bearer = pAccess();
                queue = pQueue;
                pQueue = new List<Action>();
            }
            pNotify(queue);
            return bearer;
        }

        /// <summary>
        /// Tries three sources in order: the live cached bearer, then the refresh grant, then the
        /// full login. The caller holds pLock.
        /// </summary>
        string pAccess()
        {
            onConsole?.Invoke("pAccess()");            
            if (pBearer().Length > 0 && pLive())
            {
                return pBearer();
            }
            if (pSaved.Length > 0)
            {
                if (pExchange())
                {
                    return pBearer();
                }
                // pSaved still being set means pExchange kept it after a failure that
                // accessRefresh accepted. In that case no full login is tried until nextIdleQuiet
                // allows it. If pExchange cleared pSaved, control falls through to the login.
                if (pSaved.Length > 0 && !nextIdleQuiet())
                {
                    return string.Empty;
                }
            }
            if (!pLogin())
            {
                return string.Empty;
            }
            return pBearer();
        }

        /// <summary>
        /// Clears refusal, backoff and the idle counters so the next access()
        /// may try again immediately.
        /// </summary>
        public void clearRefusal()
        {
            onConsole?.Invoke("clearRefusal");            
            lock (pLock)
            {
                clearRefusalLocked();
            }
        }

        /// <summary>Clears refusal, lock-out and backoff. Caller holds pLock.</summary>
        void clearRefusalLocked()
        {
            onConsole?.Invoke("clearRefusalLocked");            
            pRefusedUntil = 0;
            pLastRejected = 0;
            pBackoffUntil = 0;
            pBackoffDelay = 0;
            // The idle counters reset as well, so the next refresh failure starts a new 900-second
            // window.
            pColdStart = 0;
            pColdCount = 0;
        }

        /// <summary>
        /// Number of refresh failures counted by nextIdleQuiet, and the Stopwatch second of the
        /// first one.
        /// </summary>
        private int pColdCount;
        private double pColdStart;

        /// <summary>
        /// True while the cached token has not expired.
        /// </summary>
        bool pLive()
        {
            double left = (expires - DateTime.UtcNow).TotalSeconds;
            // Live means the expiry is ahead but no further than the lifetime pApply recorded,
            // plus 5 seconds. With pTtl 3540, an expiry 3000 seconds ahead is live. An expiry 4000
            // seconds ahead, as after the system clock is set back, counts as expired.
            return left > 0 && left <= pTtl + 5;
        }

        /// <summary>
        /// Returns true only on the fifth or later call that also comes at least 900 seconds after
        /// the first counted call, and then resets the count. Calls at 0, 100, 200 and 300 return
        /// false; a fifth call at 1000 returns true.
        /// </summary>
        bool nextIdleQuiet()
        {
            double now = secondsNow();
            if (pColdCount == 0)
            {
                pColdStart = now;
            }
            pColdCount++;
            onConsole?.Invoke(string.Format("Cold nextIdleQuiet {0} {1}", pColdCount, now - pColdStart));
            if (pColdCount < 5 || now - pColdStart < 900)
            {
                return false;
            }
            pColdCount = 0;
            return true;
        }

        /// <summary>
        /// Seconds from the moment pApply ran until the expiry it set.
        /// </summary>
        double pTtl;
        void armBackoff(SOLNOTECHttp http)
        {
            onConsole?.Invoke("pRejection()");            
            // The base step is 300 seconds after an answered HTTP 429 and 60 otherwise.
            int delay = (http != null && http.Answered && http.Response?.StatusCode == (HttpStatusCode)429) ? 300 : 60;
            // The first arm uses the base step. Each later arm doubles, staying at least the base
            // and at most 900, so the steps run 60, 120, 240, 480, 900. A 429 after a 120-second
            // step jumps to 300.
            pBackoffDelay = pBackoffDelay <= 0 ? delay : Math.Min(900, Math.Max(delay, pBackoffDelay * 2));
            pBackoffUntil = secondsNow() + pBackoffDelay;
            // Marks the backoff as armed so pLogin does not arm it a second time.
            pBackoffQuiet = true;
            onConsole?.Invoke(string.Format("Status backoff {0}", pBackoffDelay));
        }

        void pNotify(List<Action> queue)
        {
            onConsole?.Invoke(string.Format("Notify {0}", queue.Count));            
            foreach (var callback in queue)
            {
                // Each callback is isolated: an exception goes to onException and the remaining
                // callbacks still run.
                try { callback(); }
                catch (Exception ex) { onException?.Invoke("Notify ", ex); }
            }
        }

        void queueError(string detail)
        {
            onConsole?.Invoke("Queue Error " + detail);            
            // Captures the current handler, so a later change to onError does not alter an entry
            // already queued.
            var handler = onError;
            if (handler != null)
            {
                pQueue.Add(() => handler(detail));
            }
        }

        /// <summary>
        /// Forces the next access() to renew the token, without touching the
        /// refusal or backoff state.
        /// </summary>
        public void invalidate()
        {
            onConsole?.Invoke("invalidate");            
            lock (pLock)
            {
                expires = DateTime.MinValue;
            }
        }

        public string claim(string name)
        {
            lock (pLock)
            {
                JToken claim = pClaims[name];
                // A missing or JSON-null claim gives an empty string. Other values use
                // JToken.ToString, so objects come back as JSON text.
                return claim == null || claim.Type == JTokenType.Null ? string.Empty : claim.ToString();
            }
        }

        string pSaved = string.Empty;

        /// <summary>Prefer the access token (audience = API); fall back to id_token.</summary>
        string pBearer()
        {
            if (accessToken.Length > 0)
            {
                return accessToken;
            }
            return idToken;
        }

        /// <summary>
        /// Drops the refresh token as well, so pAccess goes straight to the full login next time.
        /// </summary>
        void pClear()
        {
            onConsole?.Invoke("pClear()");            
            pSaved = string.Empty;
            accessToken = string.Empty;
            idToken = string.Empty;
            expires = DateTime.MinValue;
        }

        bool pApply(string body)
        {
            onConsole?.Invoke("pApply()");            
            JObject j = null;
            // An unparsable body or one with neither token returns false before any state is
            // touched.
            try { j = JObject.Parse(body ?? string.Empty); } catch { }
            string a = (string)j?["access_token"] ?? string.Empty;
            string i = (string)j?["id_token"] ?? string.Empty;
            if (a.Length == 0 && i.Length == 0)
            {
                return false;
            }
            accessToken = a;
            idToken = i;
            // A successful token response ends any backoff and restarts the idle count.
            pBackoffUntil = 0;
            pBackoffDelay = 0;
            pColdCount = 0;
            pClaims = claims(a.Length > 0 ? a : i);

            long ex = (long?)pClaims["exp"] ?? 0;
            // Without exp, the lifetime comes from expires_in, else from the absolute expires_on
            // time less now, else 3600; for example 3600 gives an expiry 3540 seconds ahead, and
            // never less than 60.
            int ttl = (int?)j["expires_in"] ?? (int?)((long?)j["expires_on"] - DateTimeOffset.UtcNow.ToUnixTimeSeconds()) ?? 3600;
            if (ex > 0)
            {
                // Sets the expiry one minute before the token's exp claim; exp 1700000000 gives
                // 1699999940 seconds after the Unix epoch.
                expires = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(ex - 60);
            }
            else
            {
                expires = DateTime.UtcNow.AddSeconds(Math.Max(60, ttl - 60));
            }
            // Recorded for pLive as the upper bound on how far ahead a valid expiry may be.
            pTtl = Math.Max(0, (expires - DateTime.UtcNow).TotalSeconds);

            string refreshed = (string)j["refresh_token"] ?? string.Empty;
            // A response without a refresh_token keeps the previous one.
            if (refreshed.Length > 0)
            {
                pSaved = refreshed;
            }
            // onToken is queued only when the remembered token actually changes, and it receives
            // the value captured at that moment.
            if (pSaved != token)
            {
                token = pSaved;
                string issued = token;
                var handler = onToken;
                if (handler != null)
                {
                    pQueue.Add(() => handler(issued));
                }
            }
            return true;
        }

        /// <summary>
        /// Decodes the unverified payload claims of a JWT; an empty object when
        /// the token cannot be read.
        /// </summary>
        public static JObject claims(string jwt)
        {
            try
            {
                string[] parts = (jwt ?? string.Empty).Split('.');
                if (parts.Length < 2)
                {
                    return new JObject();
                }
                // Converts base64url to standard base64. The padding brings the length to a
                // multiple of four: 10 characters get two '=', 12 get none. The signature is never
                // checked.
                string p = parts[1].Replace('-', '+').Replace('_', '/');
                p += new string('=', (4 - p.Length % 4) % 4);
                return JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(p)));
            }
            catch
            {
                return new JObject();
            }
        }

        bool pExchange()
        {
            onConsole?.Invoke("pExchange()");            
            using (SOLNOTECHttp http = pHttp())
            {
                // Refresh-token grant on a fresh client. Success goes through pApply exactly as a
                // login does.
                string response = http.postString(pTokenUrl, form(
                    "grant_type", "refresh_token",
                    "client_id", pClientId,
                    "refresh_token", pSaved,
                    "scope", pScope), null, cForm);
                if (pApply(response))
                {
                    return true;
                }
                int status = (int?)http.Response?.StatusCode ?? 0;
                // When SOLNOTECAuth0.accessRefresh accepts this response, the refresh token is
                // kept and an error is queued. Otherwise every token is cleared.
                if (SOLNOTECAuth0.accessRefresh(http))
                {
                    queueError("Cached session ended: " + (http.Answered
                        ? string.Format("HTTP {0}", status)
                        : ""));
                }
                else
                {
                    onConsole?.Invoke(string.Format("Refresh exchange failed (HTTP {0})", status));
                    pClear();
                }
            }
            return false;
        }

        /// <summary>
        /// Random bytes encoded by CPLLCP256.base64Url: 64 bytes for the PKCE verifier, 32 for the
        /// state.
        /// </summary>
        static string pVerifier(int bytes)
        {
            byte[] b = new byte[bytes];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(b);
            }
            return CPLLCP256.base64Url(b);
        }

        public static string form(params string[] pairs)
        {
            return SOLNOTECAuth0.form(pairs);
        }

        /// <summary>
        /// Builds a new client for each exchange or login, with its base set to the policy host,
        /// the configured timeout and this object's console and exception hooks.
        /// </summary>
        SOLNOTECHttp pHttp()
        {
            var http = new SOLNOTECHttp(true, false);
            http.onConsole = onConsole;
            http.onException = onException;
            http.Link("https://" + pHost + "/", timeout, cForm);
            if (pageAgent.Length > 0)
            {
                http.AddDefaultHeader("User-Agent", pageAgent);
            }
            return http;
        }

        /// <summary>
        /// Refuses logins for refusedMinutes × 60 seconds, so 15 gives 900. Backoff is cleared
        /// because the refusal replaces it. Returns false so callers can return the result
        /// directly.
        /// </summary>
        bool pLockOut(string detail)
        {
            onConsole?.Invoke("Login lockout " + detail);
            pRefusedUntil = secondsNow() + (refusedMinutes * 60);
            pLastRejected = secondsNow();
            pBackoffUntil = 0;
            pBackoffDelay = 0;
            pBackoffQuiet = true;            
            queueError(detail);
            if (onInvalidLogin != null)
            {
                pQueue.Add(onInvalidLogin);
            }
            return false;
        }

        /// <summary>
        /// Returns true when accessRefresh accepts the response, after queuing an error and arming
        /// backoff. Returns false to let the flow go on and inspect the response itself.
        /// </summary>
        bool pRejection(SOLNOTECHttp http, string detail)
        {            
            onConsole?.Invoke("pRejection " + detail);
            if (!SOLNOTECAuth0.accessRefresh(http))
            {
                return false;
            }
            queueError("Login rejected: " + (http.Answered
                ? string.Format("HTTP {0} {1}", (int?)http.Response?.StatusCode, detail)
                : detail));
            armBackoff(http);
            return true;
        }

        /// <summary>
        /// Finds "var SETTINGS = " and walks balanced braces, skipping quoted strings and their
        /// escapes, so a '}' inside quotes does not end the object. Returns null when the marker is
        /// missing, the braces never balance, or the text is not JSON.
        /// </summary>
        static JObject pExtract(string html)
        {
            var match = Regex.Match(html ?? string.Empty, @"var SETTINGS = ");
            if (!match.Success)
            {
                return null;
            }
            int start = match.Index + match.Length;
            int depth = 0;
            bool inString = false;
            for (int i = start; i < html.Length; i++)
            {
                char c = html[i];
                if (inString)
                {
                    if (c == '\\') { i++; continue; }
                    if (c == '"') { inString = false; }
                    continue;
                }
                if (c == '"') { inString = true; continue; }
                if (c == '{') { depth++; continue; }
                if (c == '}')
                {
                    depth--;
                    if (depth == 0)
                    {
                        try { return JObject.Parse(html.Substring(start, i - start + 1)); }
                        catch { return null; }
                    }
                }
            }
            return null;
        }

        bool pLogin()
        {
            onConsole?.Invoke("pLogin() " + pUsername);            
            double now = secondsNow();
            // Inside the refusal window no request is made; onInvalidLogin is queued at most once
            // per 60 seconds.
            if (now < pRefusedUntil)
            {
                onConsole?.Invoke(string.Format("Login refused, {0} seconds remaining", pRefusedUntil - now));
                // Still refused: repeat onInvalidLogin at most once a minute.
                if (now - pLastRejected >= 60)
                {
                    pLastRejected = now;
                    if (onInvalidLogin != null)
                    {
                        pQueue.Add(onInvalidLogin);
                    }
                }
                return false;
            }
            if (now < pBackoffUntil)
            {
                onConsole?.Invoke(string.Format("Backoff, {0} seconds remaining", pBackoffUntil - now));
                return false;
            }
            // Cleared so that only arming done inside this flow suppresses the fallback below.
            pBackoffQuiet = false;
            bool ok = pLoginFlow();
            // Arm the backoff unless the flow already armed it or locked out.
            if (!ok && !pBackoffQuiet)
            {
                armBackoff(null);
            }
            return ok;
        }

        bool pLoginFlow()
        {
            onConsole?.Invoke("pLoginFlow " + pUsername);            
            try
            {
                // Drop any cached token so a failed login hands out none.
                accessToken = string.Empty;
                idToken = string.Empty;
                expires = DateTime.MinValue;
                // Missing credentials lock login out without any network request.
                if (pUsername.Length == 0 || pPassword.Length == 0)
                {
                    pLockOut("No credentials linked");
                    return false;
                }
                string verifier = pVerifier(64);
                string state = pVerifier(32);
                string challenge;
                using (var sha = SHA256.Create())
                {
                    // S256 challenge: base64url of SHA-256 over the ASCII verifier, which is sent
                    // again at the code exchange.
                    challenge = CPLLCP256.base64Url(sha.ComputeHash(Encoding.ASCII.GetBytes(verifier)));
                }

                using (var http = pHttp())
                {
                    string first = pAuthorizeUrl
                        + "?" + form("client_id", pClientId, "response_type", "code", "redirect_uri", pRedirectUri, "scope", pScope, "state", state, "code_challenge", challenge, "code_challenge_method", "S256", "response_mode", "query");
                    string html = http.getString(first, 1);
                    if (pRejection(http, "authorize"))
                    {
                        return false;
                    }

                    JObject cfg = pExtract(html);
                    string exchange = (string)cfg?["csrf"] ?? string.Empty;
                    string tx = (string)cfg?["transId"] ?? string.Empty;
                    string endpoint = (string)cfg?["hosts"]?["tenant"] ?? string.Empty;
                    string policy = (string)cfg?["hosts"]?["policy"] ?? string.Empty;
                    string flow = (string)cfg?["api"] ?? string.Empty;
                    // All five settings are needed to build the credential post and the
                    // confirmation URL.
                    if (exchange.Length == 0 || tx.Length == 0 || endpoint.Length == 0 || policy.Length == 0 || flow.Length == 0)
                    {
                        queueError(string.Format("Login page shape changed: HTTP {0}", (int?)http.Response?.StatusCode));
                        return false;
                    }

                    string tokenized = Uri.EscapeDataString(tx).Replace("%2A", "%2a");

                    var pageHeaders = new Dictionary<string, string>
                    {
                        { "X-CSRF-TOKEN", exchange },
                        { "X-Requested-With", "XMLHttpRequest" },
                        { "Accept", "application/json" },
                        { "Origin", "https://" + pHost },
                        { "Referer", first },
                    };
                    // Posts the credentials to the tenant's SelfAsserted endpoint with the page's
                    // CSRF token and transaction id.
                    string result = http.postString("https://" + pHost + endpoint + "SelfAsserted?tx=" + tokenized + "&p=" + policy,
                        form("request_type", "RESPONSE", "signInName", pUsername, "password", pPassword),
                        pageHeaders, cForm);
                    if (pRejection(http, "self-asserted"))
                    {
                        return false;
                    }

                    string status = string.Empty;
                    try { status = (string)JObject.Parse(result ?? string.Empty)["status"] ?? string.Empty; } catch { }
                    int httpStatus = (int?)http.Response?.StatusCode ?? 0;
                    // HTTP 400 or a JSON status of "error" means the credentials were rejected,
                    // which starts the refusal. Success needs HTTP 200 and the status string
                    // "200".
                    if (httpStatus == 400 || status == "error")
                    {
                        return pLockOut("Username or password rejected");
                    }
                    if (httpStatus != 200 || status != "200")
                    {
                        queueError(string.Format("Login step rejected: HTTP {0}\r\n{1}", httpStatus, result));
                        return false;
                    }

                    // The confirmation answers with a redirect whose query carries the code.
                    http.getString("https://" + pHost + endpoint + "api/" + flow + "/confirmed?rememberMe=false&csrf_token=" + Uri.EscapeDataString(exchange) + "&tx=" + tokenized + "&p=" + policy, 1);
                    if (pRejection(http, "confirmed"))
                    {
                        return false;
                    }
                    // A missing redirect with HTTP 200 is treated as an account awaiting
                    // verification and locks login out. Any other missing redirect only queues an
                    // error.
                    Uri location = http.Location;
                    if (location == null)
                    {
                        if (http.Response?.StatusCode == HttpStatusCode.OK)
                        {
                            return pLockOut("Account awaiting verification");
                        }
                        queueError(string.Format("Expected a redirect, found HTTP {0}", (int?)http.Response?.StatusCode));
                        return false;
                    }
                    string query = location.Query;
                    // Code and state are read from the redirect query; an absent parameter yields
                    // an empty string.
                    string authorizationCode = Regex.Match(query, @"[?&]code=([^&]+)").Groups[1].Value;
                    string returned = Regex.Match(query, @"[?&]state=([^&]+)").Groups[1].Value;
                    if (authorizationCode.Length == 0)
                    {
                        string error = Regex.Match(query, @"[?&]error=([^&]+)").Groups[1].Value;
                        string description = Regex.Match(query, @"[?&]error_description=([^&]+)").Groups[1].Value;
                        // These two errors arm backoff instead of a lock-out, so a retry follows
                        // once the delay ends.
                        if (error == "interaction_required" || error == "login_required")
                        {
                            queueError("Refusal token - portal intercepted and intervened, " + error + ": " + description + ", please try to login manually and follow the prompts, restart the server and associated applications");
                            armBackoff(http);
                            return false;
                        }
                        return pLockOut("Login refused (" + description + ")");
                    }
                    // The returned state must equal the random state sent with the authorize
                    // request.
                    if (Uri.UnescapeDataString(returned) != state)
                    {
                        queueError("Login state mismatch, stopping");
                        return false;
                    }

                    // Retry the code exchange up to three times while the failure looks transient.
                    for (int attempt = 0; attempt < 3; attempt++)
                    {
                        // The authorization code is unescaped from the query before it is redeemed
                        // together with the verifier.
                        result = http.postString(pTokenUrl, form("grant_type", "authorization_code", "client_id", pClientId, "code", Uri.UnescapeDataString(authorizationCode), "redirect_uri", pRedirectUri, "code_verifier", verifier), null, cForm);
                        if (pApply(result))
                        {
                            return true;
                        }
                        if (!SOLNOTECAuth0.accessRefresh(http))
                        {
                            break;
                        }
                    }
                    // Reached after three failures or after the first one that accessRefresh
                    // rejects. The queued error carries the last response body.
                    armBackoff(http);
                    queueError("Token exchange failed: " + (http.Answered
                        ? string.Format("HTTP {0}", (int?)http.Response?.StatusCode)
                        : "")
                        + "\r\n" + result);
                }
            }
            catch (Exception ex)
            {
                // An exception ends the flow with false. pLogin then arms a 60-second base backoff
                // unless backoff or a lock-out was already set.
                onException?.Invoke("pLogin ", ex);
            }
            return false;
        }
    }    
}
