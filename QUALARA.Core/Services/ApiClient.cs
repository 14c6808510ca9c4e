/*
 * Wraps the backend REST API for users, alerts, chat, push devices and location tags, returning
 * each result as a ServiceResponse rather than throwing. Most public methods build a relative
 * endpoint and pass it to one of the two CallApi overloads, which first wait on
 * CheckTokenExpiration, then attach the current bearer token, send, and map failures to error
 * responses. The token is shared state set through SetToken and also decoded locally by
 * GetCurrentUserId. When sending fails outright, a call can be handed to the retry queue, while
 * non-success status codes publish an ApiErrorMessage on the relay.
 */
using QUALARA.Core.Interfaces;
using QUALARA.Core.Models;
using QUALARA.Core.Models.DTO;
using QUALARA.Core.Models.Messages;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading.Tasks;

namespace QUALARA.Core.Services
{
    /// <summary>
    /// Both the token and the default headers live on this instance, so every request sent through
    /// the shared HttpClient carries CLIENT-TYPE and, once added, VERSION-INFO.
    /// </summary>
    public class ApiClient : IApiClient
    {
        private readonly IRetryQueue retryQueue;
        private readonly IMessageRelay messageRelay;
        private readonly Configuration configuration;
        private readonly HttpClient http;

        private readonly Uri baseUri;

        /// <summary>
        /// Null until SetToken is called; GetCurrentUser returns an error response while it is
        /// null.
        /// </summary>
        private string token;
        public ApiClient(IRetryQueue retryQueue, IMessageRelay messageRelay, Configuration configuration, HttpClient http)
        {
            this.retryQueue = retryQueue;
            this.messageRelay = messageRelay;
            this.configuration = configuration;
            this.http = http;
            // CLIENT-TYPE is "2" on mobile and "1" otherwise, and it is set once for the lifetime
            // of the HttpClient.
            this.http.DefaultRequestHeaders.Add("CLIENT-TYPE", configuration.IsMobile ? "2" : "1");
            baseUri = new Uri(this.configuration.ApiBaseUrl);
            // On mobile the version header is added immediately; on other clients it is added only
            // when a VersionInfoMessage is published, so earlier requests go out without it.
            if (configuration.IsMobile) this.http.DefaultRequestHeaders.Add("VERSION-INFO", configuration.VersionInfo);
            else this.messageRelay.Subscribe<VersionInfoMessage>(_ => this.http.DefaultRequestHeaders.Add("VERSION-INFO", configuration.VersionInfo));
        }

        public Task<ServiceResponse<List<AlertType>>> GetAlerts(int id)
        {
            var endpoint = $"user/{id}/alerts/";
           return CallApi<List<AlertType>>(endpoint, HttpMethod.Get);
        }

        public async Task<ServiceResponse<User>> GetCurrentUser()
        {
            if (this.token is not null)
            {
                try
                {
                    // Decoding the token can throw on a malformed token or a missing claim; the
                    // catch below turns that into an error response instead.
                    var id = GetCurrentUserId();
                    return await GetUser(id);
                }
                catch
                {
                    return ServiceResponse<User>.ErrorResponse();
                }
                
            }

            return ServiceResponse<User>.ErrorResponse();
        }

        public Task<ServiceResponse<User>> GetUser(int id)
        {
            var endpoint = $"user/{id}/";
            return CallApi<User>(endpoint, HttpMethod.Get);
        }

        public Task<ServiceResponse<User>> UpdateUser(User user)
        {
            var endpoint = $"user/{user.Id}/";
            return CallApi<User, User>(endpoint, HttpMethod.Put, user);
        }

        public Task<ServiceResponse<Company>> GetCompany(int companyId)
        {
            var endpoint = $"company/{companyId}";
            return CallApi<Company>(endpoint, HttpMethod.Get);
        }

        public Task<ServiceResponse<Alert>> RaiseAlert(RaiseAlertRequest alert)
        {
            var endpoint = "chat/";
            return CallApi<RaiseAlertRequest, Alert>(endpoint, HttpMethod.Post, alert);
        }

        public async Task<ServiceResponse<List<Alert>>> GetActiveAlerts()
        {
            var endpoint = $"chat?active=true";
            // The endpoint returns a paged wrapper, and only its Results are returned, so any
            // paging information is dropped.
            var result = await CallApi<PagedResult<Alert>>(endpoint, HttpMethod.Get);
            if (result.Error)
                return ServiceResponse<List<Alert>>.ErrorResponse(result.Exception);

            return new ServiceResponse<List<Alert>>(result.Value.Results.ToList());
        }

        public Task<ServiceResponse<Alert>> GetActiveAlert(int id)
        {
            var endpoint = $"chat/{id}";
            return CallApi<Alert>(endpoint, HttpMethod.Get);
        }

        public Task<ServiceResponse<AlertLoweredResponse>> LowerAlert(int alertId)
        {
            var endpoint = $"chat/{alertId}/lower_alert/";
            // PATCH with no body; the single-type CallApi overload sends no content.
            return CallApi<AlertLoweredResponse>(endpoint, new HttpMethod("PATCH"));
        }

        public Task<ServiceResponse<bool>> SendChatMessage(int alertId, string message)
        {
            var endpoint = $"chat/{alertId}/send_message/";
            return CallApi<ChatMessageRequest, bool>(endpoint, HttpMethod.Post, new ChatMessageRequest { Text = message });
        }

        public Task<ServiceResponse<bool>> UnregisterPush(string token)
        {
            var endpoint = $"firebase-device/" + token + "/";
            return CallApi<bool>(endpoint, HttpMethod.Delete);
        }

        public Task<ServiceResponse<bool>> RegisterForPush(string token, string type)
        {
            var endpoint = $"firebase-device/";
            return CallApi<PushRegistration, bool>(endpoint, HttpMethod.Post, new PushRegistration() { Token = token, Type = type });
        }

        /// <summary>
        /// Builds its own multipart request instead of using CallApi, so a send failure here is
        /// never enqueued for retry. The passed stream is disposed in the finally block whether or
        /// not the upload succeeds, so callers must not reuse it.
        /// </summary>
        public async Task<ServiceResponse<bool>> SendChatFile(int alertId, Stream file, string fileName)
        {
            HttpResponseMessage? response = null;
            try
            {
                await CheckTokenExpiration();
                var endpoint = $"chat/{alertId}/send_message/";
                using var request = new HttpRequestMessage(HttpMethod.Post, new Uri(baseUri, endpoint));
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                // The file is sent as a form field named "file" together with a fixed msg_type of
                // "3"; disposing the request also disposes this content.
                var content = new MultipartFormDataContent
                {
                    { new StringContent("3"), "msg_type" },
                    { new StreamContent(file), "file", fileName }
                };
                request.Content = content;
                response = await http.SendAsync(request);
                if (!response.IsSuccessStatusCode)
                {
                    messageRelay.Publish(new ApiErrorMessage());
                    return ServiceResponse<bool>.ErrorResponse();
                }

                return new ServiceResponse<bool>();
            }
            catch (Exception ex)
            {
                return ServiceResponse<bool>.ErrorResponse(ex);
            }
            finally
            {
                file?.Dispose();
                response?.Dispose();
            }
        }

        public Task<ServiceResponse<LocationTags>> GetLocationTags()
        {
            var endpoint = $"user/locations";
            return CallApi<LocationTags>(endpoint, HttpMethod.Get);
        }

        /// <summary>
        /// CheckTokenExpiration polls this field, so replacing it here while a request is waiting
        /// lets that request proceed with the new token.
        /// </summary>
        public void SetToken(string newToken)
        {
            this.token = newToken;
        }

        /// <summary>
        /// Only parses the token and compares its expiry with the current UTC time; the signature
        /// is not checked. A null or unparsable token is treated as invalid, and a token without an
        /// expiry gets a minimum ValidTo, so it also counts as invalid.
        /// </summary>
        public bool CheckTokenValidity(string token)
        {
            try
            {
                var jwtToken = new JwtSecurityToken(token);
 
                return jwtToken.ValidTo > DateTime.UtcNow;
                                    
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Publishes TokenExpiredMessage and then checks the token once a second for up to 20
        /// seconds. It returns once a valid token appears, or after the last check even if the
        /// token is still invalid, so the request then goes out with the old token.
        /// </summary>
        private async Task CheckTokenExpiration()
        {
            var isTokenValid = CheckTokenValidity(this.token);
            // allow up to 20 seconds for token to be refreshed.
            if (!isTokenValid)
            {
                this.messageRelay.Publish(new TokenExpiredMessage());
                for (int i = 0; i < 20; i++)
                {
                    await Task.Delay(1000);
                    if (CheckTokenValidity(this.token))
                    {
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// The body is serialised as JSON with null properties omitted.
        /// </summary>
        private async Task<ServiceResponse<TResponse>> CallApi<TRequest, TResponse>(string endpoint, HttpMethod method, TRequest body, bool canEnqueue = true) where TResponse : new()
        {
            HttpResponseMessage? response = null;
            try
            {
                await CheckTokenExpiration();
                using (var request = new HttpRequestMessage(method, new Uri(this.baseUri, endpoint)))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    var requestBody = JsonConvert.SerializeObject(body, new JsonSerializerSettings()
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    });
                    request.Content = new StringContent(requestBody, Encoding.UTF8, "application/json");
                    try
                    {
                        response = await http.SendAsync(request);
                    }
                    catch (Exception ex)
                    {
                        // retry queue only for web requests to minimise implementation complexity
                        if (canEnqueue)
                        {
                            // The argument array follows this method's parameter order (endpoint,
                            // method, body, canEnqueue) with canEnqueue set to false, and the type
                            // array supplies both generic arguments, so replaying that argument
                            // list does not enqueue again.
                            return await retryQueue.Enqueue<TResponse>(this, new object[] { endpoint, method, body, false }, new Type[] { typeof(TRequest), typeof(TResponse)});
                        }
                        // Rethrows the original exception with its stack trace intact; the outer
                        // catch turns it into an error response.
                        ExceptionDispatchInfo.Capture(ex).Throw();
                    }

                    var responseContent = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        Console.WriteLine("CRSLOG api error: " + responseContent);
                        messageRelay.Publish(new ApiErrorMessage());
                        var errorMessage = "An error has occurred, please try again later";
                        try
                        {
                            // Tries to surface a server message from the first element of
                            // "detail", falling back to the first element of "alert_type_id" when
                            // detail is empty. Any parse or shape mismatch leaves the generic
                            // message in place.
                            var json = JObject.Parse(responseContent);
                            var detail = json["detail"][0].ToString();
                            errorMessage = detail != ""? detail : json["alert_type_id"][0].ToString();
                        }
                        catch { }
                        return ServiceResponse<TResponse>.ErrorResponse(errorMessage);
                    }
                    // A 201 Created response for a bool result skips deserialisation and returns a
                    // default response.
                    if(response.StatusCode == HttpStatusCode.Created && typeof(TResponse) == typeof(bool)) return new ServiceResponse<TResponse>();

                    var result = JsonConvert.DeserializeObject<TResponse>(responseContent);
                    return new ServiceResponse<TResponse>(result);
                }
            }
            catch (Exception ex)
            {
                return ServiceResponse<TResponse>.ErrorResponse(ex);
            }
            finally
            {
                response?.Dispose();
            }
        }

        /// <summary>
        /// Same flow as the body overload, minus the request content, and on failure it returns a
        /// plain error response without extracting a server message.
        /// </summary>
        private async Task<ServiceResponse<T>> CallApi<T>(string endpoint, HttpMethod method, bool canEnqueue = true) where T : new()
        {
            HttpResponseMessage? response = null;
            try
            {
                await CheckTokenExpiration();
                using (var request = new HttpRequestMessage(method, new Uri(this.baseUri, endpoint)))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    try
                    {
                        response = await http.SendAsync(request);
                    }
                    catch (Exception ex)
                    {
                        // retry queue only for web requests to minimise implementation complexity
                        if (canEnqueue)
                        {
                            // The argument array is endpoint, method and canEnqueue set to false,
                            // matching this overload's parameters.
                            return await retryQueue.Enqueue<T>(this, new object[] { endpoint, method, false}, new Type[] { typeof(T) });
                        }
                        ExceptionDispatchInfo.Capture(ex).Throw();
                    }

                    var responseContent = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        Console.WriteLine("CRSLOG api error: " + responseContent);
                        messageRelay.Publish(new ApiErrorMessage());
                        return ServiceResponse<T>.ErrorResponse();
                    }

                    var result = JsonConvert.DeserializeObject<T>(responseContent);
                    return new ServiceResponse<T>(result);
                }
            }
            catch (Exception ex)
            {
                return ServiceResponse<T>.ErrorResponse(ex);
            }
            finally
            {
                response?.Dispose();
            }
        }

        /// <summary>
        /// Reads the user id straight from the JWT payload, the middle dot-separated segment,
        /// without validating it. That segment is base64url, so it is converted to standard base64
        /// and padded. For example, a 22-character payload gives 22 % 4 = 2, so "==" is appended. A
        /// length with remainder 0 needs no padding.
        /// </summary>
        private int GetCurrentUserId()
        {
            var tokenPayload = token.Split('.')[1];
            var padding = (tokenPayload.Length % 4) switch { 2 => 2, 3 => 1, _ => 0 };
            var payloadBytes = Convert.FromBase64String(tokenPayload.Replace('-', '+').Replace('_', '/') + "====".Substring(0, padding));
            var utf8String = Encoding.UTF8.GetString(payloadBytes);
            var json = JObject.Parse(utf8String);
            // The same id is also set as the user on the error-reporting scope, so later reported
            // events are tagged with it.
            Sentry.SentrySdk.ConfigureScope(scope =>
            {
                scope.User = new Sentry.SentryUser { Id = json.Value<int>("custom:qualara_id").ToString() };
            });

            return json.Value<int>("custom:qualara_id");
        }
    }

}
