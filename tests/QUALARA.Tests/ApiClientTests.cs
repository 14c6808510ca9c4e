/*
 * Tests how the API client handles errors, token renewal and offline retry against TestApp's fake
 * HTTP layer. Each test sets a token first, and requests carry it as a bearer header.
 */
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using QUALARA.Core.Interfaces;
using QUALARA.Core.Models.DTO;
using QUALARA.Core.Models.Messages;

namespace QUALARA.Tests
{
    public class ApiClientTests
    {
        private static HttpResponseMessage Status(HttpStatusCode code, string body) => new HttpResponseMessage(code) { Content = new StringContent(body, Encoding.UTF8, "application/json") };

        /// <summary>
        /// In these cases the expected message is the first non-empty string in the error JSON. An
        /// empty detail falls through to the field error, and a body that is not JSON gives the
        /// generic text.
        /// </summary>
        [Theory]
        [InlineData("{\"detail\":[\"You cannot raise this alert.\"]}", "You cannot raise this alert.")]
        [InlineData("{\"detail\":[\"\"],\"alert_type_id\":[\"Unknown alert type.\"]}", "Unknown alert type.")]
        [InlineData("<html>Bad gateway</html>", "An error has occurred, please try again later")]
        public async Task ErrorMessagesComeFromTheServer(string body, string message)
        {
            using var app = new TestApp();
            var api = app.Get<IApiClient>();
            api.SetToken(TestApp.Jwt(1));
            var errors = 0;
            app.Get<IMessageRelay>().Subscribe<ApiErrorMessage>(_ => errors++);
            app.Api.Routes["POST chat/"] = _ => Status(HttpStatusCode.BadRequest, body);

            var result = await api.RaiseAlert(new RaiseAlertRequest { AlertTypeId = 3 });

            Assert.True(result.Error);
            Assert.Equal(message, result.Message);
            // Exactly one ApiErrorMessage is expected for the single failed call.
            Assert.Equal(1, errors);
        }

        [Fact]
        public async Task ExpiredTokenWaitsForTheRenewedOne()
        {
            using var app = new TestApp();
            var api = app.Get<IApiClient>();
            var renewed = TestApp.Jwt(4);
            // Jwt(4, -60) gives an already expired token for user 4. The subscriber swaps in the
            // renewed token when the client announces the expiry, and the request must go out with
            // the renewed one.
            api.SetToken(TestApp.Jwt(4, -60));
            app.Get<IMessageRelay>().Subscribe<TokenExpiredMessage>(_ => api.SetToken(renewed));
            app.Api.Get("user/4/", new User { Id = 4, FirstName = "Ann" });

            var user = await api.GetCurrentUser();

            Assert.Equal("Ann", user.Value.FirstName);
            Assert.Equal("Bearer " + renewed, app.Api.Requests[^1].Headers.Authorization.ToString());
        }

        [Fact]
        public async Task FailedCallIsReplayedWhenTheNetworkReturns()
        {
            using var app = new TestApp();
            var api = app.Get<IApiClient>();
            api.SetToken(TestApp.Jwt(1));
            var online = false;
            // Every request counts as offline until the flag flips. The HEAD route is registered
            // so that HEAD requests to the base address succeed once the network is back.
            app.Api.Offline = _ => !online;
            app.Api.Routes["HEAD "] = _ => new HttpResponseMessage(HttpStatusCode.OK);
            app.Api.Get("company/9", new Company { Id = 9, FooterNote = "Back" });

            var pending = api.GetCompany(9);
            // After 200 ms offline the call must still be pending rather than failed. The
            // 15-second wait bounds the retry once the network returns.
            await Task.Delay(200);
            Assert.False(pending.IsCompleted);
            online = true;

            var company = await pending.WaitAsync(System.TimeSpan.FromSeconds(15));
            Assert.Equal("Back", company.Value.FooterNote);
        }
    }
}
