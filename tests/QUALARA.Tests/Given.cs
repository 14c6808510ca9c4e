/*
 * Supplies shared fixtures: a user with two main-alert settings, an alert-type factory, sign-in
 * helpers that register the user with the fake API and log in through the login view model, and a
 * factory for active alerts.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using QUALARA.Core.Interfaces;
using QUALARA.Core.Models.DTO;
using QUALARA.Core.ViewModels;

namespace QUALARA.Tests
{
    /// <summary>The signed-in user, alert types and alerts the tests start from.</summary>
    public static class Given
    {
        /// <summary>
        /// This is a shared static instance, so a test that changes its fields should work on a
        /// copy, as the hardware-button test does.
        /// </summary>
        public static readonly User Ann = new User
        {
            Id = 4, Email = "ann@school.example", FirstName = "Ann", LastName = "Lee", CompanyId = 1, CompanyName = "North High", PermissionLevel = 1,
            UserMainAlertSettings = new[] { new UserMainAlertSettings { AlertTypeId = 2, Position = 1 }, new UserMainAlertSettings { AlertTypeId = 1, Position = 2 } }
        };

        /// <summary>
        /// Every type gets the same button colours, and by default it has no countdown and no
        /// emergency call.
        /// </summary>
        public static AlertType Type(int id, string name, int? timeout = null, bool e911 = false) => new AlertType
        {
            Id = id, Name = name, CancellationTimeout = timeout, CallsE911 = e911,
            ButtonSettings = new AlertTypeButtonSettings { BackgroundColor = "#f00", TextColor = "#fff" }
        };

        public static Task<TestApp> SignedIn(params AlertType[] alerts) => SignedInAs(Ann, alerts);

        public static async Task<TestApp> SignedInAs(User user, params AlertType[] alerts)
        {
            var app = new TestApp();
            app.Api.SignUp(user, "Secret1!", alerts);
            // Resolves the alert list view model before logging in, so it already exists during
            // the login sync.
            app.Get<AlertListViewModel>();
            await LogIn(app, user);
            return app;
        }

        /// <summary>Signs in through the login view model with the password SignUp gave.</summary>
        public static async Task LogIn(TestApp app, User user)
        {
            var login = app.Get<LoginViewModel>();
            login.Username = user.Email;
            login.Password = "Secret1!";
            await login.Login.ExecuteCommand();
            // Login counts as finished only once the alert service has recorded a synchronization
            // time.
            await TestApp.Until(() => app.Get<IAlertService>().LastSynchronization != null);
        }

        /// <summary>An active alert of the type, raised by Ann or by Bob (any other id).</summary>
        public static Alert Raised(int id, AlertType type, int by = 4) => new Alert
        {
            Id = id, AlertType = type, AlertTypeId = type.Id, RaisingUserId = by, RaisingUser = by == Ann.Id ? Ann : new User { Id = by, FirstName = "Bob", LastName = "Stone" },
            CreatedAt = DateTime.UtcNow, EmergencyPhoneNumber = type.CallsE911 ? "911" : null, Messages = new List<Message>()
        };
    }
}
