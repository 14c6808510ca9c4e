/*
 * Renders the sign-in screen as a hand-built render tree, with up to three sections driven by
 * view-model flags: the normal email and password login, a reset-code form, and a forced password
 * update. A busy spinner and an error line can appear below them. Text and checkbox inputs bind
 * both ways to view-model properties, and the buttons pass view-model commands to CommandButton.
 * The view model is initialized only after the first render, and pressing Enter in the login
 * fields can start the login command directly.
 */
using System.Threading.Tasks;
using QUALARA.Core.ViewModels;
using QUALARA.Desktop.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace QUALARA.Desktop.Pages
{
    /// <summary>
    /// Page component whose state lives in a LoginViewModel exposed as VM by the base class; every
    /// visible section is recomputed from that state on each render.
    /// </summary>
    public class Login : ViewModelComponent<LoginViewModel>
    {
        /// <summary>
        /// Shared by the reset and update sections so both show the same password requirements as
        /// raw markup.
        /// </summary>
        private const string PasswordRules = "<p>Your password needs to have at least one uppercase letter, lowercase letter, digit and special character, and be at least eight characters long.</p>";

        /// <summary>
        /// Sequence numbers are fixed literals that increase through the method, so the renderer
        /// can match frames between renders even when conditional sections appear or disappear; any
        /// new element needs its own unused number.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "login");
            builder.AddMarkupContent(2, "<img src=\"./media/QUALARA_Logo.png\">");

            if (this.VM.RegularLogin)
            {
                builder.AddMarkupContent(3, "<h2>Login</h2>\r\n        ");
                builder.AddMarkupContent(4, "<label>Email</label>\r\n        ");
                builder.OpenElement(5, "input");
                builder.AddAttribute(6, "type", "text");
                builder.AddAttribute(7, "class", "spaceBelow");
                // Keyup is wired alongside the value binding, so LoginKeyUp can react to Enter
                // while typing in the email field.
                builder.AddAttribute(8, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, LoginKeyUp));
                builder.AddAttribute(9, "value", BindConverter.FormatValue(this.VM.Username));
                // Username is written on every input event, not on change, so it is already
                // current when the Enter keyup handler runs the login command.
                builder.AddAttribute(10, "oninput", EventCallback.Factory.CreateBinder(this, value => this.VM.Username = value, this.VM.Username));
                // Marks "value" as the attribute the preceding event updates, so the renderer
                // tracks the browser-side value instead of overwriting what the user typed.
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();

                // When the email is flagged as enterprise, the password field, remember-me
                // checkbox and forgot-password button are all left out, leaving only the email
                // field and the Login button.
                if (this.VM.IsEnterpriseEmail == false)
                {
                    builder.AddMarkupContent(11, "<label>Password</label>\r\n            ");
                    builder.OpenElement(12, "input");
                    builder.AddAttribute(13, "type", "password");
                    builder.AddAttribute(14, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, PasswordKeyUp));
                    builder.AddAttribute(15, "value", BindConverter.FormatValue(this.VM.Password));
                    builder.AddAttribute(16, "oninput", EventCallback.Factory.CreateBinder(this, value => this.VM.Password = value, this.VM.Password));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.AddMarkupContent(17, "\r\n            ");
                    builder.OpenElement(18, "div");
                    builder.AddAttribute(19, "class", "rememberUser");
                    builder.OpenElement(20, "input");
                    builder.AddAttribute(21, "type", "checkbox");
                    builder.AddAttribute(22, "checked", BindConverter.FormatValue(this.VM.RememberMe));
                    // For a checkbox the binder converts the change event into a bool for
                    // RememberMe, paired with "checked" rather than "value" below.
                    builder.AddAttribute(23, "onchange", EventCallback.Factory.CreateBinder(this, value => this.VM.RememberMe = value, this.VM.RememberMe));
                    builder.SetUpdatesAttributeName("checked");
                    builder.CloseElement();
                    builder.AddMarkupContent(24, "\r\n                ");
                    builder.AddMarkupContent(25, "<span>Remember me</span>");
                    builder.CloseElement();
                }

                // Hiding the button while busy removes the way to click Login again until the
                // command finishes.
                if (!this.VM.IsBusy)
                {
                    builder.OpenComponent<CommandButton>(26);
                    builder.AddAttribute(27, "Text", "Login");
                    builder.AddAttribute(28, "Command", this.VM.Login);
                    builder.AddAttribute(29, "CssClass", "btn");
                    builder.CloseComponent();
                }

                if (this.VM.IsEnterpriseEmail == false && !this.VM.IsBusy)
                {
                    builder.OpenComponent<CommandButton>(30);
                    builder.AddAttribute(31, "Text", "Forgot password?");
                    builder.AddAttribute(32, "Command", this.VM.RequestPasswordReset);
                    builder.AddAttribute(33, "CssClass", "btnText spaceAbove");
                    builder.CloseComponent();
                }

                builder.OpenElement(34, "p");
                builder.AddContent(35, "By logging in you accept the ");
                builder.OpenElement(36, "a");
                // The links have no href; each click runs the matching view-model command through
                // an event callback.
                builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.VM.OpenPrivacyPolicy.ExecuteCommand));
                builder.AddContent(38, "privacy policy");
                builder.CloseElement();
                builder.AddContent(39, ", ");
                builder.OpenElement(40, "a");
                builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.VM.OpenTermsAndConditions.ExecuteCommand));
                builder.AddContent(42, "terms and conditions");
                builder.CloseElement();
                builder.AddContent(43, " and ");
                builder.OpenElement(44, "a");
                builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.VM.OpenEULA.ExecuteCommand));
                builder.AddContent(46, "EULA");
                builder.CloseElement();
                builder.AddContent(47, " of TeamAlert.");
                builder.CloseElement();
            }

            // Checked independently of RegularLogin, so this section renders whenever the flag is
            // set, after any login section.
            if (this.VM.PasswordResetRequested)
            {
                builder.AddMarkupContent(48, "<h2>Reset password</h2>\r\n        ");
                builder.AddMarkupContent(49, "<label>Reset code</label>\r\n        ");
                builder.OpenElement(50, "input");
                builder.AddAttribute(51, "class", "spaceBelow");
                builder.AddAttribute(52, "value", BindConverter.FormatValue(this.VM.ResetCode));
                // Unlike the login fields, ResetCode is updated on the change event, so the view
                // model sees the value when the field commits it, usually on losing focus, not per
                // keystroke.
                builder.AddAttribute(53, "onchange", EventCallback.Factory.CreateBinder(this, value => this.VM.ResetCode = value, this.VM.ResetCode));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.AddMarkupContent(54, "\r\n        ");
                builder.AddMarkupContent(55, "<label>New password</label>\r\n        ");
                builder.OpenElement(56, "input");
                builder.AddAttribute(57, "type", "password");
                builder.AddAttribute(58, "class", "spaceBelow");
                builder.AddAttribute(59, "value", BindConverter.FormatValue(this.VM.NewPassword));
                builder.AddAttribute(60, "onchange", EventCallback.Factory.CreateBinder(this, value => this.VM.NewPassword = value, this.VM.NewPassword));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();

                // Both Reset and Cancel vanish together while busy; the spinner below takes their
                // place.
                if (!this.VM.IsBusy)
                {
                    builder.OpenComponent<CommandButton>(61);
                    builder.AddAttribute(62, "Text", "Reset password");
                    builder.AddAttribute(63, "Command", this.VM.ResetPassword);
                    builder.AddAttribute(64, "CssClass", "btn spaceBelow spaceAbove");
                    builder.CloseComponent();
                    builder.AddMarkupContent(65, "\r\n            ");
                    builder.OpenComponent<CommandButton>(66);
                    builder.AddAttribute(67, "Text", "Cancel");
                    builder.AddAttribute(68, "Command", this.VM.Cancel);
                    builder.AddAttribute(69, "CssClass", "btnText");
                    builder.CloseComponent();
                }

                builder.AddMarkupContent(70, PasswordRules);
            }

            // Reuses the NewPassword property also bound in the reset section, so a value typed in
            // one form appears in the other if both render.
            if (this.VM.NewPasswordRequired)
            {
                builder.AddMarkupContent(71, "<h2>Update password</h2>\r\n        ");
                builder.AddMarkupContent(72, "<label>New password</label>\r\n        ");
                builder.OpenElement(73, "input");
                builder.AddAttribute(74, "type", "password");
                builder.AddAttribute(75, "class", "spaceBelow");
                builder.AddAttribute(76, "value", BindConverter.FormatValue(this.VM.NewPassword));
                builder.AddAttribute(77, "onchange", EventCallback.Factory.CreateBinder(this, value => this.VM.NewPassword = value, this.VM.NewPassword));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();

                if (!this.VM.IsBusy)
                {
                    builder.OpenComponent<CommandButton>(78);
                    builder.AddAttribute(79, "Text", "Update password");
                    builder.AddAttribute(80, "Command", this.VM.SetupNewPassword);
                    builder.AddAttribute(81, "CssClass", "btn spaceBelow spaceAbove");
                    builder.CloseComponent();
                    builder.AddMarkupContent(82, "\r\n            ");
                    builder.OpenComponent<CommandButton>(83);
                    builder.AddAttribute(84, "Text", "Cancel");
                    builder.AddAttribute(85, "Command", this.VM.Cancel);
                    builder.AddAttribute(86, "CssClass", "btnText");
                    builder.CloseComponent();
                }

                builder.AddMarkupContent(87, PasswordRules);
            }

            // Shown for any section whenever the view model reports work in progress.
            if (this.VM.IsBusy)
            {
                builder.AddMarkupContent(88, "<div class=\"lds-ripple\"><div></div>\r\n            <div></div></div>");
            }

            // AddContent inserts ErrorMessage as text, so its characters are encoded rather than
            // parsed as markup.
            if (this.VM.Error)
            {
                builder.OpenElement(89, "p");
                builder.AddAttribute(90, "style", "color: red;");
                builder.AddContent(91, this.VM.ErrorMessage);
                builder.CloseElement();
            }

            // Closes the outer "login" div opened first, keeping the frame tree balanced.
            builder.CloseElement();
        }

        /// <summary>
        /// Initialize runs once, after the first render has been produced from the view model's
        /// starting state.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);

            if (firstRender)
            {
                await this.VM.Initialize();
            }
        }

        /// <summary>
        /// Enter in the password field always runs the login command, whatever the enterprise flag.
        /// </summary>
        private async Task PasswordKeyUp(KeyboardEventArgs e)
        {
            if (e.Key == "Enter") await this.VM.Login.ExecuteCommand();
        }

        /// <summary>
        /// Enter in the email field logs in only when the password field is shown; with an
        /// enterprise email the Login button is the only trigger here.
        /// </summary>
        private async Task LoginKeyUp(KeyboardEventArgs e)
        {
            if (e.Key == "Enter" && this.VM.IsEnterpriseEmail == false) await this.VM.Login.ExecuteCommand();
        }
    }
}
