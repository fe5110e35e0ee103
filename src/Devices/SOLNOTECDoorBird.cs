/*
 * Connects to a DoorBird station over HTTPS with basic authentication, reports progress through
 * the inherited callbacks, and pulses its relays. Link checks the settings, builds the shared HTTP
 * client and calls getInfo, then hands Relays to onAdd and starts a poller; each poller timeout
 * runs polling_Timedout, which requests info.cgi to track whether the station can be reached.
 * Pulses and polls send their request and read the response inside _httpLock, so another call
 * cannot overwrite the response in between. checkLogin works on its own short-lived client and
 * never touches the shared one.
 */
using System;
using System.Net;

using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;

namespace SOLNOTEC.Devices
{
  public partial class SOLNOTECDoorBird : SOLNOTECBaseActions
  {
    /// <summary>
    /// Used both as the poller's starting interval and as its backoffMaximum.
    /// </summary>
    public const int cAliveSeconds = 60;
    /// <summary>
    /// Passed only as the second argument of http.Link in checkLogin.
    /// </summary>
    public const int cCheckSeconds = 3;

    private string _host;
    private string _username;
    private string _password;
    private SOLNOTECHttp _http;
    private SOLNOTECPolling _polling;
    /// <summary>
    /// Guards the replacement and disposal of _http and each request together with the reading of
    /// its Response.
    /// </summary>
    private readonly object _httpLock = new object();
    private SOLNOTECDoorBirdRelays _relays;
    private string _build = String.Empty;
    /// <summary>
    /// Raised by pulseRelay_Post when the station answers 204 No Content to a pulse.
    /// </summary>
    public Action onNoPermission;

    public SOLNOTECDoorBird()
      : base()
    {
    }

    public SOLNOTECDoorBirdRelays Relays { get => _relays; private set => _relays = value; }
    public string Build { get => _build; private set => _build = value; }

    /// <summary>
    /// The poller is stopped before the client is disposed, so no new poll starts against a client
    /// that is being torn down.
    /// </summary>
    public override void Dispose()
    {
      onConsole?.Invoke("SOLNOTECDoorBird.Dispose");

      _polling?.Dispose();
      _polling = null;

      // Under the lock, so a pulse or poll already running finishes on the client first.
      lock (_httpLock)
      {
        _http?.Dispose();
        _http = null;
      }

      base.Dispose();
    } // Dispose

    public bool Link(string host, string username, string password)
    {
      onConsole?.Invoke("SOLNOTECDoorBird.Link " + host + "/" + username);

      // Host and username are trimmed but the password is not, and a null value of any of the
      // three becomes an empty string.
      _host = host?.Trim() ?? String.Empty;
      _username = username?.Trim() ?? String.Empty;
      _password = password ?? String.Empty;

      // validate configuraiton
      if (_host == String.Empty)
      {
        onInvalidIP?.Invoke();
        return false;
      }
      if (_username == String.Empty || _password == String.Empty)
      {
        onInvalidLogin?.Invoke();
        return false;
      }

      try
      {
        onBegin?.Invoke();

        // polling is lazy, make sure this is disabled with null
        _polling?.Dispose();
        _polling = null;

        // The old client is replaced under the lock so that a pulse or poll already in progress
        // finishes first; the new client shares this object's console and exception callbacks.
        lock (_httpLock)
        {
          _http?.Dispose();
          _http = new SOLNOTECHttp(false, true);
          _http.onConsole = onConsole;
          _http.onException = onException;
        }

        // Zero is passed where checkLogin passes cCheckSeconds.
        if (!_http.Link("https://" + _host, 0, "application/json"))
        {
          // shouldnt throw, but make sure we warn invalid ip
          onInvalidIP?.Invoke();
          return false;
        }

        _http.AddBasicAuthentication(_username, _password);

        // On this failure, and on the Link failure above, onBegin has fired but onEnd never does,
        // and no poller runs until Link next succeeds.
        if (!getInfo())
          return false;

        onAdd?.Invoke(Relays);

        // Polling starts only after getInfo succeeds, so a poll never runs without Relays being
        // set.
        _polling = new SOLNOTECPolling();
        _polling.onConsole = onConsole;
        _polling.onException = onException;
        _polling.backoffMaximum = cAliveSeconds;
        _polling.onTimedout = polling_Timedout;
        _polling.Start(cAliveSeconds);

        onEnd?.Invoke();
        return true;
      }
      catch (Exception ex) { onException?.Invoke("SOLNOTECDoorBird.Link", ex); }
      return false;
    } // Link

    /// <summary>
    /// Returns a three-state answer. It gives true only for a 200 reply. It gives false for an
    /// empty username or password, or for a 204 or 401 reply. It gives null for an empty host, a
    /// failed Link, any other status, or an exception. The password is not trimmed, which matches
    /// Link.
    /// </summary>
    public bool? checkLogin(string host, string username, string password)
    {
      onConsole?.Invoke("SOLNOTECDoorBird.checkLogin " + host + "/" + username);

      host = host?.Trim() ?? String.Empty;
      username = username?.Trim() ?? String.Empty;
      // NOTE nothing can be "valid" in the negative , but even negative its possible we didnt get enough data to know
      if (host == String.Empty)
        return null;
      if (username == String.Empty || String.IsNullOrEmpty(password))
        return false;

      try
      {
        using (var http = new SOLNOTECHttp(false, true))
        {
          http.onConsole = onConsole;
          // NOTE this could be InvalidIP or timeout, or bad network
          if (!http.Link("https://" + host, cCheckSeconds, "application/json"))
            return null;

          http.AddBasicAuthentication(username, password);

          http.getNoResponse("/bha-api/info.cgi", 1); // just 1 second
          // No response at all counts as BadGateway, which falls through to null.
          HttpStatusCode code = http.Response?.StatusCode ?? HttpStatusCode.BadGateway;

          switch (code)
          {
            case HttpStatusCode.OK:
              return true;
            case HttpStatusCode.NoContent:
            case HttpStatusCode.Unauthorized:
              return false;
          } // switch
          return null;
        }
      }
      catch (Exception ex) { onException?.Invoke("SOLNOTECDoorBird.checkLogin", ex); }
      return null;
    } // checkLogin

    /// <summary>Call this after overriding callbacks. Safe if console is null</summary>
    public void setConsole(Action<string> console)
    {
      if (console != null)
        console("SOLNOTECDoorBird.setConsole");

      // Only the console callback is passed on to the client, the relays and the poller;
      // onException stays as each of them already had it.
      onConsole = console;

      if (_http != null)
        _http.onConsole = console;
      if (Relays != null)
        Relays.onConsole = console;
      if (_polling != null)
        _polling.onConsole = console;
    } // setConsole

    /// <summary>Checks for an alive connection to relay</summary>
    private void polling_Timedout()
    {
      onConsole?.Invoke("SOLNOTECDoorBird.polling_Timedout");

      // Local copies keep the null check and the later use on the same objects, even if Dispose
      // sets the fields to null in the meantime.
      SOLNOTECHttp http = _http;
      SOLNOTECDoorBirdRelays relays = Relays;
      if (http == null || relays == null)
        return;

      HttpStatusCode code;
      // The info.cgi body is thrown away; only the status code is used.
      lock (_httpLock) try
        {
          http.getJSON<DoorBirdInfo>("/bha-api/info.cgi", 1);
          code = http.Response?.StatusCode ?? HttpStatusCode.BadGateway;
        }
        catch (Exception ex)
        {
          onException?.Invoke("SOLNOTECDoorBird.polling_Timedout", ex);
          code = HttpStatusCode.BadGateway;
        }

      // unavailable would be no connection, bad request, and probably not found. none of that should happen
      bool isAvailable = (code != HttpStatusCode.BadGateway && code != HttpStatusCode.RequestTimeout);

      // Reports each outcome to the poller, whose backoff is capped at cAliveSeconds by Link.
      if (isAvailable)
        _polling?.Succeeded();
      else
        _polling?.Failed();

      // onUpdate fires only when availability changes, not on every poll.
      if (relays.isAvailable != isAvailable)
      {
        onConsole?.Invoke(String.Format("{0} relay isAvailable {1} ({2})", "SOLNOTECDoorBird",
          (isAvailable ? "Yes" : "No"), (int)code));

        relays.isAvailable = isAvailable;
        onUpdate?.Invoke(relays);
      }
    } // polling_Timedout

    /// <summary>
    /// Returns false without a request when there is no client or the relay id is empty. The id is
    /// URL-escaped, and the returned body is ignored; the result comes from the status code read
    /// while the lock is still held.
    /// </summary>
    public bool pulseRelay(string relay)
    {
      onConsole?.Invoke("SOLNOTECDoorBird.pulseRelay " + relay + "/");

      if (_http == null || String.IsNullOrEmpty(relay))
        return false;

      lock (_httpLock) try
        {
          _http.getJSON<DoorBirdStatus>("/bha-api/open-door.cgi?r=" + Uri.EscapeDataString(relay), 1);
          return pulseRelay_Post("open-door");
        }
        catch (Exception ex) { onException?.Invoke("SOLNOTECDoorBird.pulseRelay(open-door)", ex); }
      return false;
    } // pulseRelay


    /// <summary>
    /// Bounds-checks the index against the relay list; for example, with two relays an index of 2
    /// or -1 returns false.
    /// </summary>
    public bool pulseRelay(int index)
    {
      onConsole?.Invoke(String.Format("{0}.pulseRelay Index: {1}/", "SOLNOTECDoorBird", index));

      var relays = Relays?.Relays;
      if (relays == null || index < 0 || index >= relays.Count)
      {
        onConsole?.Invoke(String.Format("{0}.pulseRelay Index: {1}/ Failed", "SOLNOTECDoorBird", index));
        return false;
      }

      return pulseRelay(relays[index].relay);
    } // pulseRelay

    /// <summary>
    /// Must run right after a request on _http while the caller holds _httpLock, because it reads
    /// _http.Response. Only 200 returns true; every other code returns false after raising the
    /// callback that matches it.
    /// </summary>
    private bool pulseRelay_Post(string action)
    {
      onConsole?.Invoke("SOLNOTECDoorBird.pulseRelay_Post " + action);

      HttpStatusCode code = _http.Response?.StatusCode ?? HttpStatusCode.BadGateway;

      onConsole?.Invoke(String.Format("{0}.{1} StatusCode:{2} {3}", "SOLNOTECDoorBird", action, (int)code, code));

      switch (code)
      {
        case HttpStatusCode.OK: // 200
          return true;
        case HttpStatusCode.Unauthorized: // 401
          onInvalidLogin?.Invoke();
          break;
        case HttpStatusCode.NoContent: // 204
          onNoPermission?.Invoke();
          break;
        case HttpStatusCode.NotFound: // 404
        case HttpStatusCode.RequestTimeout: // 408
        case HttpStatusCode.BadGateway: // 502
          onInvalidIP?.Invoke();
          break;
        default:
          onError?.Invoke(String.Format("{0}.{1} StatusCode:{2} {3}", "SOLNOTECDoorBird", action, (int)code, code));
          break;
      } // switch

      return false;
    } // pulseRelay_Post
  } // SOLNOTECDoorBird
}
