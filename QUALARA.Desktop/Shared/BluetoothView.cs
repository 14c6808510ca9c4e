/*
 * Renders the Bluetooth device settings section, but only when VM.ShouldDisplay is true. A form
 * sets the button press type and whether to disconnect when the screen locks. Below it are actions
 * that depend on connection state. A connected device gets Disconnect and Test connection buttons
 * and a battery reading. During a connection attempt only "Connecting..." shows; otherwise there
 * is a Connect button. The form inputs write straight to view model properties, and connect and
 * disconnect clicks await the view model before notifying JavaScript.
 */
using QUALARA.Core.Interfaces;
using QUALARA.Core.Models;
using QUALARA.Desktop.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace QUALARA.Desktop.Shared
{
    public class BluetoothView : ViewModelComponent<BluetoothViewModel>
    {
        /// <summary>
        /// Used to report connect and disconnect clicks to JavaScript.
        /// </summary>
        [Inject]
        private IJSRuntime JS { get; set; }
        [Inject]
        private ISettingsService Settings { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // When ShouldDisplay is false nothing is rendered, heading included.
            if (VM.ShouldDisplay)
            {
                __builder.AddMarkupContent(0, "<h4 style=\"margin-top: 10px;\">Bluetooth device</h4>\r\n    ");
                __builder.OpenComponent<EditForm>(1);
                // The form's Model is the component itself. Each input binds to a VM property
                // through its own explicit Value, ValueChanged and ValueExpression attributes.
                __builder.AddAttribute(2, "Model", this);
                __builder.AddAttribute(3, "ChildContent", new RenderFragment<EditContext>(context => formBuilder =>
                {
                    // Input components need a ValueExpression to identify their field to the
                    // EditContext. These point at the same VM properties that the Value and
                    // ValueChanged attributes read and write.
                    Expression<Func<PressTypeSetting>> pressTypeExpression = () => VM.ButtonPressType;
                    Expression<Func<bool>> disconnectExpression = () => VM.DisconnectBluetoothWhenScreenLocked;

                    formBuilder.AddMarkupContent(4, "<label>Button press type</label>\r\n        ");
                    formBuilder.OpenComponent<InputSelect<PressTypeSetting>>(5);
                    formBuilder.AddAttribute(6, "Value", VM.ButtonPressType);
                    formBuilder.AddAttribute(7, "ValueChanged", EventCallback.Factory.Create<PressTypeSetting>(this, value => VM.ButtonPressType = value));
                    formBuilder.AddAttribute(8, "ValueExpression", pressTypeExpression);
                    // The three options carry the enum members Single, Double and Triple as their
                    // values. InputSelect parses the chosen value back into PressTypeSetting
                    // before raising ValueChanged.
                    formBuilder.AddAttribute(9, "ChildContent", new RenderFragment(optionsBuilder =>
                    {
                        optionsBuilder.OpenElement(10, "option");
                        optionsBuilder.AddAttribute(11, "value", PressTypeSetting.Single);
                        optionsBuilder.AddContent(12, "Single");
                        optionsBuilder.CloseElement();
                        optionsBuilder.AddMarkupContent(13, "\r\n            ");
                        optionsBuilder.OpenElement(14, "option");
                        optionsBuilder.AddAttribute(15, "value", PressTypeSetting.Double);
                        optionsBuilder.AddContent(16, "Double");
                        optionsBuilder.CloseElement();
                        optionsBuilder.AddMarkupContent(17, "\r\n            ");
                        optionsBuilder.OpenElement(18, "option");
                        optionsBuilder.AddAttribute(19, "value", PressTypeSetting.Triple);
                        optionsBuilder.AddContent(20, "Triple");
                        optionsBuilder.CloseElement();
                    }));
                    formBuilder.CloseComponent();
                    formBuilder.AddMarkupContent(21, "\r\n        ");
                    formBuilder.OpenElement(22, "label");
                    formBuilder.AddMarkupContent(23, "<span>Disconnect device when screen locked</span>\r\n            ");
                    formBuilder.OpenComponent<InputCheckbox>(24);
                    formBuilder.AddAttribute(25, "type", "checkbox");
                    formBuilder.AddAttribute(26, "Value", VM.DisconnectBluetoothWhenScreenLocked);
                    // Toggling the checkbox writes the new bool straight to
                    // VM.DisconnectBluetoothWhenScreenLocked; the callback is bound to this
                    // component, which then re-renders.
                    formBuilder.AddAttribute(27, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => VM.DisconnectBluetoothWhenScreenLocked = value));
                    formBuilder.AddAttribute(28, "ValueExpression", disconnectExpression);
                    formBuilder.CloseComponent();
                    formBuilder.CloseElement();
                }));
                __builder.CloseComponent();
                // DeviceConnected is tested before Connecting, so a connected device never shows
                // the connecting text even if both flags are true.
                if (VM.DeviceConnected)
                {
                    __builder.OpenElement(29, "button");
                    __builder.AddAttribute(30, "class", "btn");
                    __builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBluetoothDisconnectClick));
                    __builder.AddContent(32, "Disconnect device");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(33, "\r\n        ");
                    __builder.OpenElement(34, "button");
                    __builder.AddAttribute(35, "class", "btn");
                    __builder.AddAttribute(36, "style", "margin-top: 10px; margin-bottom: 10px;");
                    // Test connection calls VM.TestConnection directly, with no JavaScript
                    // notification, unlike the connect and disconnect buttons.
                    __builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, VM.TestConnection));
                    __builder.AddContent(38, "Test connection");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(39, "\r\n        ");
                    __builder.OpenElement(40, "p");
                    __builder.AddContent(41, "Battery level: ");
                    // Renders as, for example, "Battery level: 80%"; the value is shown as
                    // VM.BatteryLevel holds it, with no formatting here.
                    __builder.AddContent(42, VM.BatteryLevel);
                    __builder.AddContent(43, "%");
                    __builder.CloseElement();
                }
                else if (VM.Connecting)
                {
                    __builder.AddMarkupContent(44, "<p>Connecting...</p>");
                }
                else
                {
                    __builder.OpenElement(45, "button");
                    __builder.AddAttribute(46, "class", "btn");
                    __builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBluetoothConnectClick));
                    __builder.AddContent(48, "Connect device");
                    __builder.CloseElement();
                }
            }
        }

        /// <summary>
        /// JavaScript is notified only after VM.Connect completes; if Connect throws, the
        /// notification does not run.
        /// </summary>
        private async Task OnBluetoothConnectClick()
        {
            await VM.Connect();
            await JS.InvokeVoidAsync("bluetoothConnectClick");
        }

        /// <summary>
        /// Same order as connecting: VM.Disconnect is awaited before bluetoothDisconnectClick is
        /// invoked, and an exception from it skips the notification.
        /// </summary>
        private async Task OnBluetoothDisconnectClick()
        {
            await VM.Disconnect();
            await JS.InvokeVoidAsync("bluetoothDisconnectClick");
        }
    }
}
