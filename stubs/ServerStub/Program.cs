// Stand-in (stubs/) for the hosts the app names, none of which can be had here: one HTTPS server on
// 127.0.0.1:5443 (certificate made at start) that Chromium reaches for api.example (REST API),
// ws2.prod.alerts.example (realtime socket), auth.example (sign-in service) and google.com (the
// network probe), and that also serves the built desktop app and the host bridge stand-in host.js.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QUALARA.Core.Models.DTO;
using ServerStub;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();
builder.Logging.AddFilter("Microsoft", LogLevel.Warning);
builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, 5443, l => l.UseHttps(Certificate())));
builder.Services.AddCors(o => o.AddDefaultPolicy(p => p.AllowAnyOrigin().AllowAnyHeader().AllowAnyMethod()));
builder.Services.AddSingleton(new Store(Path.Combine(builder.Environment.ContentRootPath, "seed.json")));
builder.Services.AddSingleton<Tokens>();
builder.Services.AddSingleton<Realtime>();
builder.Services.AddSingleton<SignIn>();

var app = builder.Build();
var store = app.Services.GetRequiredService<Store>();
var tokens = app.Services.GetRequiredService<Tokens>();
var realtime = app.Services.GetRequiredService<Realtime>();
var signIn = app.Services.GetRequiredService<SignIn>();
var probeUp = true;

app.UseCors();
app.Use(async (context, next) =>
{
    // The network probe: HEAD https://google.com answers while the network is "up".
    if (context.Request.Host.Host == "google.com")
    {
        if (!probeUp) context.Abort();
        return;
    }
    try { await next(); }
    catch (Refusal refusal)
    {
        context.Response.StatusCode = refusal.Status;
        await context.Response.WriteAsync(JsonConvert.SerializeObject(new { detail = new[] { refusal.Message } }));
    }
});
app.UseWebSockets();

// Drives the probe for a run: POST https://localhost:5443/stub/network?up=false|true
app.MapPost("/stub/network", (bool up) => probeUp = up);
app.Map("/ws", async context =>
{
    if (!context.WebSockets.IsWebSocketRequest) { context.Response.StatusCode = 400; return; }
    await realtime.Serve(await context.WebSockets.AcceptWebSocketAsync());
});
app.MapGet("/host.js", () => Results.File(Path.GetFullPath(Path.Combine(app.Environment.ContentRootPath, "..", "host.js")), "text/javascript"));
signIn.Map(app);

var api = app.MapGroup("/api/v2");
api.MapGet("/user/{id:int}/", (HttpContext c, int id) => { Caller(c); return Json(store.User(id)); });
api.MapPut("/user/{id:int}/", async (HttpContext c, int id) =>
{
    var user = store.User(Self(c, id));
    user.Status = JsonConvert.DeserializeObject<User>(await new StreamReader(c.Request.Body).ReadToEndAsync())?.Status ?? user.Status;
    return Json(user);
});
api.MapGet("/company/{id:int}", (HttpContext c, int id) =>
    store.User(Caller(c)).CompanyId == id ? Json(store.Data.Company) : throw new Refusal(404, "Company not found."));
api.MapGet("/user/{id:int}/alerts/", (HttpContext c, int id) => Json(store.AlertTypesOf(Self(c, id))));
api.MapGet("/user/locations", (HttpContext c) => { Caller(c); return Json(new { results = store.Data.LocationTags }); });
api.MapGet("/chat", (HttpContext c) =>
{
    var active = store.ActiveAlerts(Caller(c));
    return Json(new { count = active.Count, next = (string)null, previous = (string)null, results = active });
});
api.MapGet("/chat/{id:int}", (HttpContext c, int id) => Json(store.Alert(id, Caller(c))));
api.MapPost("/chat/", async (HttpContext c) =>
{
    var userId = Caller(c);
    var alert = store.Raise(userId, JsonConvert.DeserializeObject<RaiseAlertRequest>(await new StreamReader(c.Request.Body).ReadToEndAsync()));
    await realtime.Push(store.Concerned(alert), "raiseAlert", new { AlertId = alert.Id, Displayed = true });
    return Json(alert, 201);
});
api.MapMethods("/chat/{id:int}/lower_alert/", new[] { "PATCH" }, async (HttpContext c, int id) =>
{
    var alert = store.Lower(id, Caller(c));
    await realtime.Push(store.Concerned(alert), "lowerAlert", alert.Id);
    return Json(new AlertLoweredResponse { Message = "Alert ended." });
});
api.MapPost("/chat/{id:int}/send_message/", async (HttpContext c, int id) =>
{
    var user = store.User(Caller(c));
    var alert = store.Alert(id, user.Id);
    if (alert.LoweredAt != null) throw new Refusal(400, "This alert has ended.");
    Message message;
    if (c.Request.HasFormContentType)
    {
        var file = (await c.Request.ReadFormAsync()).Files["file"] ?? throw new Refusal(400, "No file was sent.");
        using var bytes = new MemoryStream();
        await file.CopyToAsync(bytes);
        var folder = Guid.NewGuid().ToString("N");
        store.Files[folder] = (bytes.ToArray(), file.ContentType);
        message = store.AddMessage(alert, user, Store.FileMessage, null, $"https://api.example/media/chat/{folder}/{Uri.EscapeDataString(Path.GetFileName(file.FileName))}");
    }
    else
    {
        var text = JObject.Parse(await new StreamReader(c.Request.Body).ReadToEndAsync()).Value<string>("text");
        if (string.IsNullOrWhiteSpace(text)) throw new Refusal(400, "A message cannot be blank.");
        message = store.AddMessage(alert, user, Store.SystemMessage, text);
    }
    await realtime.Push(store.Concerned(alert), "chatMessage", message);
    return Json(message, 201);
});
api.MapGet("/sso-providers/get-company-sso-provider", (string email) => Json(new { provider = signIn.Provider(email) }));
api.MapGet("/user/first-sso-sign-in", (HttpContext c) =>
{
    var account = store.Account(tokens.Read(Bearer(c))?.Value<string>("email"));
    if (account == null || !account.Sso) throw new Refusal(401, "Invalid SSO token.");
    account.SsoLinked = true;
    return Json(new { detail = "Account linked." });
});

app.MapGet("/media/chat/{folder}/{name}", (string folder, string name) =>
    store.Files.TryGetValue(folder, out var file) ? Results.File(file.Bytes, file.Type, name) : Results.NotFound());
app.MapGet("/media/attachments/{name}", (string name) =>
    Results.File(Path.Combine(app.Environment.ContentRootPath, "media", "attachments", Path.GetFileName(name)), "application/octet-stream", name));

app.MapStaticAssets();
app.MapFallbackToFile("index.html");
app.Run();

static string Bearer(HttpContext c) => c.Request.Headers.Authorization.ToString().Replace("Bearer ", string.Empty);

int Caller(HttpContext c) => tokens.Read(Bearer(c))?.Value<int?>("custom:qualara_id") ?? throw new Refusal(401, "Your session has expired. Please sign in again.");

int Self(HttpContext c, int id) => Caller(c) == id ? id : throw new Refusal(403, "You can only use your own account.");

static IResult Json(object value, int status = 200) => Results.Content(JsonConvert.SerializeObject(value), "application/json", statusCode: status);

static X509Certificate2 Certificate()
{
    var request = new CertificateRequest("CN=localhost", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    var names = new SubjectAlternativeNameBuilder();
    foreach (var host in new[] { "localhost", "api.example", "auth.example", "ws2.prod.alerts.example", "google.com" }) names.AddDnsName(host);
    request.CertificateExtensions.Add(names.Build());
    using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
    return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
}
