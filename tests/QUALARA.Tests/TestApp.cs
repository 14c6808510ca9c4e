/*
 * Builds an in-memory copy of the desktop app for component tests. TestApp registers the real
 * services through Program.ConfigureServices, then puts FakeHost in place of the JavaScript
 * runtime and FakeApi behind every HttpClient. Both fakes record what they receive, so tests can
 * assert on calls, storage and request bodies. FakeHost answers localStorage from a dictionary and
 * any other identifier from a handler set with On, while FakeApi maps "METHOD path" keys to
 * objects that it serializes as JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using QUALARA.Core.Interfaces;
using QUALARA.Core.Models.DTO;
using QUALARA.Core.ViewModels;
using QUALARA.Desktop;
using QUALARA.Desktop.Pages;
using QUALARA.Desktop.Services;

namespace QUALARA.Tests
{
    /// <summary>
    /// The app's services as Program joins them, with only what the host answers replaced: the
    /// JavaScript runtime (Electron's bridge and the browser's localStorage) and the HTTP handler.
    /// </summary>
    public sealed class TestApp : BunitContext
    {
        public FakeHost Host { get; } = new FakeHost();
        public FakeApi Api { get; } = new FakeApi();

        public TestApp()
        {
            // The fakes are added after the app's own services, so they are the ones resolved for
            // IJSRuntime and HttpClient.
            Program.ConfigureServices(Services);
            Services.AddSingleton<IJSRuntime>(Host);
            // Each scope gets its own HttpClient, but all of them send through the same FakeApi,
            // so routes and recorded requests are shared.
            Services.AddScoped(_ => new HttpClient(Api));
            // Default login answer, with the email, the password and the .NET reference as
            // arguments. A matching email (case ignored) and password yield a one-hour token for
            // that user, and anything else yields an ERROR-prefixed message. Tests replace it with
            // Host.On when they need another outcome.
            Host.On("login", args => Auth(args[2]).SetLoginResult(
                Api.Passwords.TryGetValue((string)args[0], out var user) && user.Password == (string)args[1] ? Jwt(user.Id) : "ERRORIncorrect username or password."));
        }

        public T Get<T>() => Services.GetRequiredService<T>();

        /// <summary>Renders Root as Program does, once it has subscribed; main opens the main screen.</summary>
        public async Task<IRenderedComponent<Root>> RenderRoot(bool main)
        {
            var root = Render<Root>();
            // Root subscribes to the relay once its socket has tried to connect.
            await Until(() => Get<DesktopLogger>().Log.Any(m => m.Message.StartsWith("Web sockets error")), 30);
            if (main)
            {
                // Navigating after the wait and rendering again makes Root show the main screen.
                await Get<INavigationService>().NavigateTo<MainViewModel>();
                root.Render();
            }
            return root;
        }

        /// <summary>The service behind the .NET reference the host is handed.</summary>
        public static DesktopAuthenticationService Auth(object reference) => ((DotNetObjectReference<DesktopAuthenticationService>)reference).Value;

        /// <summary>
        /// Builds an unsigned token whose header and payload are base64url without padding and
        /// whose signature is the literal sig, so the code under test can read exp and the user id
        /// from it. A negative secondsValid gives a past expiry; for example, -10 gives an exp ten
        /// seconds ago.
        /// </summary>
        public static string Jwt(int userId, int secondsValid = 3600)
        {
            static string B64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            var exp = DateTimeOffset.UtcNow.AddSeconds(secondsValid).ToUnixTimeSeconds();
            return B64("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." + B64("{\"exp\":" + exp + ",\"custom:qualara_id\":" + userId + "}") + ".sig";
        }

        public static async Task Until(Func<bool> condition, int seconds = 10)
        {
            // Checks every 50 ms, so the default of 10 seconds means 200 tries; the check after
            // the loop throws TimeoutException if the condition is still false.
            for (var i = 0; i < seconds * 20 && !condition(); i++)
                await Task.Delay(50);
            if (!condition()) throw new TimeoutException("condition not met");
        }
    }

    /// <summary>
    /// Records every host call; localStorage is a dictionary, other calls are answered by Answers.
    /// </summary>
    public sealed class FakeHost : IJSInProcessRuntime
    {
        public Dictionary<string, string> Storage { get; } = new Dictionary<string, string>();
        public List<(string Name, object[] Args)> Calls { get; } = new List<(string, object[])>();
        public Dictionary<string, Func<object[], object>> Answers { get; } = new Dictionary<string, Func<object[], object>>();

        /// <summary>
        /// Replaces any earlier answer under the same name; the wrapped answer returns null, so
        /// Invoke yields default for it.
        /// </summary>
        public void On(string name, Action<object[]> answer) => Answers[name] = args => { answer(args); return null; };

        /// <summary>
        /// Copies Calls before filtering, so calls the app adds later do not change this
        /// enumeration.
        /// </summary>
        public IEnumerable<object[]> CallsTo(string name) => Calls.ToList().Where(x => x.Name == name).Select(x => x.Args);

        public TValue Invoke<TValue>(string identifier, params object[] args)
        {
            // Every call is recorded before it is answered, localStorage calls included.
            Calls.Add((identifier, args));
            object result = identifier switch
            {
                "localStorage.getItem" => Storage.TryGetValue((string)args[0], out var v) ? v : null,
                "localStorage.setItem" => Storage[(string)args[0]] = (string)args[1],
                "localStorage.removeItem" => Storage.Remove((string)args[0]),
                "localStorage.hasOwnProperty" => Storage.ContainsKey((string)args[0]),
                _ => Answers.TryGetValue(identifier, out var answer) ? answer(args) : null
            };
            // A result of any other type, or a null answer, comes back as default(TValue); for
            // example, setItem's string asked for as bool gives false.
            return result is TValue value ? value : default;
        }

        /// <summary>
        /// Async calls complete at once with the synchronous answer.
        /// </summary>
        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object[] args) => new ValueTask<TValue>(Invoke<TValue>(identifier, args));

        /// <summary>
        /// The cancellation token is ignored.
        /// </summary>
        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object[] args) => InvokeAsync<TValue>(identifier, args);
    }

    /// <summary>
    /// The API server in memory: "METHOD path" routes answer JSON; an unknown route is a 404.
    /// </summary>
    public sealed class FakeApi : HttpMessageHandler
    {
        public Dictionary<string, Func<HttpRequestMessage, object>> Routes { get; } = new Dictionary<string, Func<HttpRequestMessage, object>>();
        /// <summary>
        /// Keyed by email with case ignored, so logins in any casing match; SignUp fills it and
        /// TestApp's default login answer reads it.
        /// </summary>
        public Dictionary<string, (int Id, string Password)> Passwords { get; } = new Dictionary<string, (int, string)>(StringComparer.OrdinalIgnoreCase);
        public List<HttpRequestMessage> Requests { get; } = new List<HttpRequestMessage>();
        public List<string> Bodies { get; } = new List<string>();
        /// <summary>
        /// Any request this returns true for makes SendAsync throw HttpRequestException before
        /// routing, after the request has been recorded.
        /// </summary>
        public Func<HttpRequestMessage, bool> Offline { get; set; } = _ => false;

        public void Get(string path, object value) => Routes["GET " + path] = _ => value;

        /// <summary>
        /// Registers the password and the GET routes used after sign-in: the user, its company (id
        /// 0 when CompanyId is null) with a footer note, the given alert types, and empty chat and
        /// location lists. Calling it again overwrites the same entries.
        /// </summary>
        public void SignUp(User user, string password, params AlertType[] alerts)
        {
            Passwords[user.Email] = (user.Id, password);
            Get($"user/{user.Id}/", user);
            Get($"company/{user.CompanyId ?? 0}", new Company { Id = user.CompanyId ?? 0, FooterNote = "Stay safe" });
            Get($"user/{user.Id}/alerts/", alerts.ToList());
            Get("chat?active=true", new { count = 0, results = new Alert[0] });
            Get("user/locations", new { results = new object[0] });
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Requests.Add(request);
            Bodies.Add(request.Content == null ? null : await request.Content.ReadAsStringAsync());
            if (Offline(request)) throw new HttpRequestException("offline");
            // Strips the /api/v2/ prefix and any leading slash, so a request to /api/v2/user/4/
            // matches the key GET user/4/; the query string stays part of the key.
            var path = request.RequestUri.PathAndQuery.Replace("/api/v2/", string.Empty).TrimStart('/');
            if (!Routes.TryGetValue(request.Method + " " + path, out var route))
                return new HttpResponseMessage(HttpStatusCode.NotFound);
            var value = route(request);
            // A route may return a whole HttpResponseMessage to set its own status; any other
            // value, null included, is serialized as a 200 JSON body.
            if (value is HttpResponseMessage response) return response;
            return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(JsonConvert.SerializeObject(value)) };
        }
    }
}
