// Stand-in for a DoorBird intercom station (a device: not rebuilt). Basic authentication against
// the users it was started with; info.cgi lists its build and relays, open-door.cgi pulses one.
using System.Text;
using System.Text.Json;

namespace Stubs
{
    public static class Station
    {
        public const string cBuild = "15120529";

        /// <param name="users">NAME:PASSWORD, or NAME:PASSWORD:norelay for a user without relay permission</param>
        public static WebApplication Start(int port, string[] relays, string[] users, Action<string> log)
        {
            return Servers.Start(port, log, app =>
            {
                app.MapGet("/bha-api/info.cgi", (HttpContext context) => user(context, users) == null
                    ? Results.Unauthorized()
                    : json(new { BHA = new { RETURNCODE = "1", VERSION = new[] { new { BUILD_NUMBER = cBuild, RELAYS = relays } } } }));
                app.MapGet("/bha-api/open-door.cgi", (HttpContext context, string r) =>
                {
                    string[] found = user(context, users);
                    if (found == null)
                        return Results.Unauthorized();
                    if (found.Length > 2 && found[2] == "norelay")
                        return Results.NoContent();
                    if (!relays.Contains(r))
                        return Results.BadRequest();
                    log("relay " + r + " pulsed");
                    return json(new { BHA = new { RETURNCODE = "1" } });
                });
            });
        }

        private static IResult json(object value) => Results.Text(JsonSerializer.Serialize(value), "application/json");

        /// <summary>The user whose name and password the request's Basic authentication carries, else null.</summary>
        private static string[] user(HttpContext context, string[] users)
        {
            string header = context.Request.Headers.Authorization.ToString();
            if (!header.StartsWith("Basic "))
                return null;
            string pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6)));
            return users.Select(spec => spec.Split(':')).FirstOrDefault(spec => pair == spec[0] + ":" + spec[1]);
        }
    }
}
