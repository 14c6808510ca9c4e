/*
 * Boots the Blazor WebAssembly desktop client. Error and trace reporting starts first. Then the
 * App component is mounted on the #app element and every service and view model is registered in
 * the container. The host then runs until the app stops.
 */
using System.Net.Http;
using System.Threading.Tasks;
using QUALARA.Core.Interfaces;
using QUALARA.Core.Services;
using QUALARA.Core.ViewModels;
using QUALARA.Desktop.Services;
using QUALARA.Desktop.ViewModels;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Sentry;

namespace QUALARA.Desktop
{
    public class Program
    {
        /// <summary>
        /// Sentry is set up before the host exists, so it is active for the whole run. The using
        /// declaration disposes its handle only when Main returns, after RunAsync has finished.
        /// </summary>
        public static async Task Main(string[] args)
        {
            using var sentry = SentrySdk.Init(o =>
            {
                o.Dsn = "https://examplePublicKey@o0.ingest.sentry.example/0";
                o.Debug = true;
                // Global mode keeps one Sentry scope for the whole process, which fits a
                // single-user client app.
                o.IsGlobalModeEnabled = true;
                // A rate of 0.25 sends roughly one in four transactions as a performance trace;
                // error events are not sampled by this setting.
                o.TracesSampleRate = 0.25;
            });

            var builder = WebAssemblyHostBuilder.CreateDefault(args);
            builder.RootComponents.Add<App>("#app");
            ConfigureServices(builder.Services);
            await builder.Build().RunAsync();
        }

        /// <summary>
        /// Registration lives outside Main so it can be applied to any IServiceCollection. Blazor
        /// WebAssembly has one scope per app instance, so each scoped entry below acts as a single
        /// shared instance. For example, every component injecting ActiveAlertsViewModel gets the
        /// same object.
        /// </summary>
        internal static void ConfigureServices(IServiceCollection services)
        {
            services.AddScoped<HttpClient>();
            services.AddBlazoredLocalStorage();

            services.AddScoped<IRepository, DesktopRepository>();
            services.AddScoped<Core.Services.Configuration, DesktopConfiguration>();
            services.AddScoped<IAuthenticationService, DesktopAuthenticationService>();
            services.AddScoped<IApiClient, ApiClient>();
            services.AddScoped<ICognitoClient, CognitoClient>();
            services.AddScoped<IAlertService, AlertService>();
            services.AddScoped<IMessageRelay, MessageRelay>();
            services.AddScoped<INavigationService, NavigationService>();
            services.AddScoped<IRetryQueue, RetryQueue>();
            services.AddScoped<ISettingsService, SettingsService>();
            services.AddScoped<ILocationProvider, LocationProvider>();
            services.AddScoped<IReminderManager, ReminderManager>();
            services.AddScoped<IFileDownloader, DesktopFileDownloader>();
            services.AddScoped<IFilePicker, DesktopFilePicker>();
            services.AddScoped<IMapLauncher, DesktopMapLauncher>();
            services.AddScoped<ICredentialsManager, CredentialsManager>();

            // Registered as its concrete type, so consumers must inject WebSocketClient itself
            // rather than an interface.
            services.AddScoped<WebSocketClient>();

            services.AddScoped<LoginViewModel>();
            services.AddScoped<MainViewModel>();
            services.AddScoped<AlertDelayViewModel>();
            services.AddScoped<ChatViewModel>();
            services.AddScoped<AlertListViewModel>();
            services.AddScoped<ActiveAlertsViewModel>();
            services.AddScoped<SettingsViewModel>();
            services.AddScoped<UserViewModel>();
            services.AddScoped<HeaderViewModel>();
            services.AddScoped<FooterViewModel>();
            services.AddScoped<BluetoothViewModel>();
            services.AddScoped<UpdateStatusViewModel>();
            services.AddScoped<LocationTagsViewModel>();

            services.AddScoped<DesktopLogger>();
        }
    }
}
