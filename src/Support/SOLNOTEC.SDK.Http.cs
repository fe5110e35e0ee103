using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// HTTP client of the station and sign-in clients. Redirects are never followed, and a call
    /// never throws for an HTTP status: it keeps the response for the caller to read and returns
    /// the body, or null (default) when nothing came back or it can't be parsed.
    /// </summary>
    public class SOLNOTECHttp : IDisposable
    {
        private readonly HttpClientHandler _handler;
        private HttpClient _client;
        private HttpResponseMessage _response;
        public Action<string> onConsole;
        public Action<string, Exception> onException;

        /// <param name="useCookies">Keeps cookies across calls, as a sign-in portal needs.</param>
        /// <param name="acceptSelfSigned">Accepts the server's certificate unchecked, as a
        /// station with a self-signed certificate needs.</param>
        public SOLNOTECHttp(bool useCookies, bool acceptSelfSigned)
        {
            _handler = new HttpClientHandler { AllowAutoRedirect = false, UseCookies = useCookies };
            if (acceptSelfSigned)
                _handler.ServerCertificateCustomValidationCallback = (message, certificate, chain, errors) => true;
        }

        public HttpResponseMessage Response { get => _response; }
        /// <summary>True when the last call got a response at all.</summary>
        public bool Answered { get => _response != null; }
        /// <summary>The absolute target of the last response's redirect, or null.</summary>
        public Uri Location { get => _response?.Headers.Location == null ? null : new Uri(_response.RequestMessage.RequestUri, _response.Headers.Location); }

        /// <summary>
        /// Paths of later calls are relative to url; seconds above zero limit each call, and
        /// contentType is what the calls accept. False when url is not an absolute URL.
        /// </summary>
        public bool Link(string url, int seconds, string contentType)
        {
            onConsole?.Invoke("SOLNOTECHttp.Link " + url);

            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
                return false;

            _client?.Dispose();
            _client = new HttpClient(_handler, false) { BaseAddress = uri };
            if (seconds > 0)
                _client.Timeout = TimeSpan.FromSeconds(seconds);
            _client.DefaultRequestHeaders.TryAddWithoutValidation("Accept", contentType);
            return true;
        } // Link

        public void AddBasicAuthentication(string username, string password)
        {
            onConsole?.Invoke("SOLNOTECHttp.AddBasicAuthentication " + username);

            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password)));
        } // AddBasicAuthentication

        public void AddDefaultHeader(string name, string value)
        {
            onConsole?.Invoke("SOLNOTECHttp.AddDefaultHeader " + name);

            _client.DefaultRequestHeaders.TryAddWithoutValidation(name, value);
        } // AddDefaultHeader

        public void getNoResponse(string path, int seconds)
        {
            onConsole?.Invoke("SOLNOTECHttp.getNoResponse " + path);

            send(new HttpRequestMessage(HttpMethod.Get, path), seconds);
        } // getNoResponse

        public T getJSON<T>(string path, int seconds)
        {
            onConsole?.Invoke("SOLNOTECHttp.getJSON " + path);

            string body = send(new HttpRequestMessage(HttpMethod.Get, path), seconds);
            try
            {
                return body == null ? default(T) : JsonConvert.DeserializeObject<T>(body);
            }
            catch (JsonException) { return default(T); }
        } // getJSON

        public string getString(string url, int seconds)
        {
            onConsole?.Invoke("SOLNOTECHttp.getString " + url);

            return send(new HttpRequestMessage(HttpMethod.Get, url), seconds);
        } // getString

        /// <summary>headers, when given, are added to this request alone.</summary>
        public string postString(string url, string body, Dictionary<string, string> headers, string contentType)
        {
            onConsole?.Invoke("SOLNOTECHttp.postString " + url);

            var request = new HttpRequestMessage(HttpMethod.Post, url);
            request.Content = new StringContent(body ?? String.Empty, Encoding.UTF8);
            request.Content.Headers.ContentType = new MediaTypeHeaderValue(contentType);
            if (headers != null)
                foreach (var header in headers)
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            return send(request, 0);
        } // postString

        private string send(HttpRequestMessage request, int seconds)
        {
            onConsole?.Invoke("SOLNOTECHttp.send " + request.Method + " " + request.RequestUri);

            _response = null;
            try
            {
                using (var cancel = seconds > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(seconds)) : new CancellationTokenSource())
                {
                    _response = _client.SendAsync(request, cancel.Token).GetAwaiter().GetResult();
                    onConsole?.Invoke(String.Format("SOLNOTECHttp.send StatusCode:{0}", (int)_response.StatusCode));
                    return _response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                }
            }
            catch (Exception ex) { onException?.Invoke("SOLNOTECHttp.send " + request.RequestUri, ex); }
            return null;
        } // send

        public void Dispose()
        {
            onConsole?.Invoke("SOLNOTECHttp.Dispose");

            _client?.Dispose();
            _handler.Dispose();
        } // Dispose
    }
}
