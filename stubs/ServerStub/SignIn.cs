// Stand-in (stubs/), plain: the Cognito sign-in service. Password sign-in with the first-time new
// password and the reset code (written to this server's log, where an email would carry it), and
// the SSO hosted pages, token, refresh and revoke endpoints.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace ServerStub;

public sealed class SignIn(Store store, Tokens tokens, ILogger<SignIn> log)
{
    private readonly ConcurrentDictionary<string, string> resetCodes = new();
    private readonly ConcurrentDictionary<string, string> authCodes = new();
    private readonly ConcurrentDictionary<string, string> refreshTokens = new();
    private readonly ConcurrentDictionary<string, (string Email, DateTime Until)> idpSessions = new();

    public record Request(string Username, string Password, string NewPassword, string Code);

    public void Map(WebApplication app)
    {
        app.MapPost("/stub/login", (Request r) =>
        {
            var account = store.Account(r.Username);
            if (account == null || account.Sso || account.Password != r.Password) return Error("Incorrect username or password.");
            return Result(account.NewPasswordRequired ? "NEW_PASSWORD_REQUIRED" : IdToken(account));
        });
        app.MapPost("/stub/new-password", (Request r) =>
        {
            var account = store.Account(r.Username);
            if (account == null || account.Password != r.Password || !account.NewPasswordRequired) return Error("Invalid session for the user, session is expired.");
            if (PolicyError(r.NewPassword) is string error) return Error(error);
            account.Password = r.NewPassword;
            account.NewPasswordRequired = false;
            return Result(IdToken(account));
        });
        app.MapPost("/stub/forgot-password", (Request r) =>
        {
            var account = store.Account(r.Username);
            if (account == null || account.Sso) return Error("Username/client id combination not found.");
            var code = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
            resetCodes[account.User.Email] = code;
            log.LogWarning("Password reset code for {Email}: {Code}", account.User.Email, code);
            return Result("OK");
        });
        app.MapPost("/stub/reset-password", (Request r) =>
        {
            var account = store.Account(r.Username);
            if (account == null || !resetCodes.TryGetValue(account.User.Email, out var code) || code != r.Code?.Trim())
                return Error("Invalid verification code provided, please try again.");
            if (PolicyError(r.NewPassword) is string error) return Error(error);
            resetCodes.TryRemove(account.User.Email, out _);
            account.Password = r.NewPassword;
            account.NewPasswordRequired = false;
            return Result("OK");
        });

        app.MapGet("/oauth2/authorize", (string identity_provider) =>
            idpSessions.TryGetValue(identity_provider ?? "", out var session) && session.Until > DateTime.UtcNow
                ? CodePage(session.Email)
                : LoginPage(identity_provider, null));
        app.MapPost("/oauth2/authorize", async (HttpContext context, string identity_provider) =>
        {
            var form = await context.Request.ReadFormAsync();
            var account = store.Account(form["email"]);
            if (account == null || !account.Sso || Provider(account.User.Email) != identity_provider || account.Password != form["password"])
                return LoginPage(identity_provider, "Incorrect email or password.");
            idpSessions[identity_provider] = (account.User.Email, DateTime.UtcNow.AddMinutes(1));
            return CodePage(account.User.Email);
        });
        app.MapPost("/token", async (HttpContext context) =>
        {
            var form = await context.Request.ReadFormAsync();
            string email = null;
            if (form["grant_type"] == "authorization_code" && authCodes.TryRemove(form["code"].ToString(), out var byCode)) email = byCode;
            if (form["grant_type"] == "refresh_token" && refreshTokens.TryGetValue(form["refresh_token"].ToString(), out var byRefresh)) email = byRefresh;
            if (email == null) return Results.Json(new { error = "invalid_grant" }, statusCode: 400);
            var idToken = IdToken(store.Account(email));
            var refresh = form["grant_type"] == "refresh_token" ? null : Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
            if (refresh != null) refreshTokens[refresh] = email;
            return Results.Json(new Dictionary<string, object>
            {
                ["id_token"] = idToken, ["access_token"] = idToken, ["token_type"] = "Bearer", ["expires_in"] = tokens.Lifetime.ToString(), ["refresh_token"] = refresh
            }.Where(x => x.Value != null).ToDictionary());
        });
        app.MapPost("/oauth2/revoke", async (HttpContext context) =>
        {
            var form = await context.Request.ReadFormAsync();
            refreshTokens.TryRemove(form["token"].ToString(), out _);
            return Results.Ok();
        });
    }

    /// <summary>The identity provider of the company that owns the email's domain, or null.</summary>
    public string Provider(string email) => store.Data.SsoProviders.GetValueOrDefault(email?.Split('@').LastOrDefault()?.Trim().ToLowerInvariant() ?? "");

    private string IdToken(Account account) => tokens.Issue(account.User.Email, !account.Sso || account.SsoLinked ? account.User.Id : null);

    private static string PolicyError(string password) =>
        password != null && password.Length >= 8 && Regex.IsMatch(password, "[A-Z]") && Regex.IsMatch(password, "[a-z]") && Regex.IsMatch(password, "[0-9]") && Regex.IsMatch(password, "[^A-Za-z0-9]")
            ? null
            : "Password does not conform to policy: it needs an uppercase letter, a lowercase letter, a digit, a special character and eight characters.";

    private static IResult Result(string result) => Results.Json(new { result });

    /// <summary>A refusal, for the host bridge to hand on as "ERROR" + message.</summary>
    private static IResult Error(string message) => Results.Json(new { message });

    private IResult CodePage(string email)
    {
        var code = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
        authCodes[code] = email;
        return Results.Content($"<!DOCTYPE html><p>Signed in. Returning to the app…</p><script>parent.postMessage({{ ssoCode: '{code}' }}, '*');</script>", "text/html");
    }

    private static IResult LoginPage(string provider, string error) => Results.Content(
        $"""
        <!DOCTYPE html><html><body style="font-family: sans-serif;">
        <h3>Sign in with {WebUtility.HtmlEncode(provider)}</h3>
        <p style="color: red;">{WebUtility.HtmlEncode(error)}</p>
        <form method="post"><label>Email <input name="email" type="email"></label><br><br>
        <label>Password <input name="password" type="password"></label><br><br><button type="submit">Sign in</button></form>
        </body></html>
        """, "text/html");
}
