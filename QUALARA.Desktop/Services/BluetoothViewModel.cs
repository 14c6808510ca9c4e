/*
 * Bridges the Bluetooth button panel and the browser-side script through IJSRuntime. The
 * constructor creates a DotNetObjectReference, and Initialize passes it to the script once. After
 * that the script calls the JSInvokable methods to push the battery level and connection changes,
 * and to read the screen-lock setting. Connect, Disconnect and TestConnection go the other way and
 * call script functions, then re-query the connection state. The two setting properties write
 * through to ISettingsService. Every AlertRaisedMessage on the relay makes the lights blink, and
 * the panel is marked for display only on the Windows client type.
 */
using System;
using QUALARA.Core.Models.Messages;
using QUALARA.Core.ViewModels.Base;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using QUALARA.Core.Models;
using System.Threading.Tasks;
using QUALARA.Core.Interfaces;
using QUALARA.Core.Services;

namespace QUALARA.Desktop.Services
{
    public class BluetoothViewModel : ViewModelBase
    {
        private readonly IJSRuntime _jsRuntime;
        private readonly IMessageRelay _messageRelay;
        private readonly ISettingsService _settings;
        /// <summary>
        /// Handed to the script in Initialize so script code can call the JSInvokable methods on
        /// this same instance.
        /// </summary>
        private readonly DotNetObjectReference<BluetoothViewModel> _reference;
        private bool _initialized;
        private bool _shouldDisplay;
        private bool _connecting;
        private bool _deviceConnected;
        private int _batteryLevel;
        private bool _showConnectBluetoothIcon;
        private PressTypeSetting _buttonPressType;
        private bool _disconnectBluetoothWhenScreenLocked;

        public BluetoothViewModel(IJSRuntime jsRuntime, IMessageRelay messageRelay, ISettingsService settings, Configuration configuration)
        {
            _jsRuntime = jsRuntime;
            _messageRelay = messageRelay;
            _settings = settings;
            _reference = DotNetObjectReference.Create(this);
            // The blink call is not awaited, so the relay handler returns at once and script
            // errors are not seen here.
            _messageRelay.Subscribe<AlertRaisedMessage>(msg =>
            {
                _jsRuntime.InvokeVoidAsync("blinkLights", new int[] { 1, 2, 4 }, 60);
            });

            // The fields are seeded directly rather than through the properties, so construction
            // neither saves settings back nor sends setPressType to the script.
            _disconnectBluetoothWhenScreenLocked = _settings.Settings.DisconnectBlutoothWhenScreenLocked;
            _buttonPressType = _settings.Settings.PressType;

            _shouldDisplay = configuration.ClientType == ClientType.Windows;
        }

        public bool ShouldDisplay { get => _shouldDisplay; set => Set(ref _shouldDisplay, value); }
        public bool Connecting { get => _connecting; set => Set(ref _connecting, value); }
        public bool DeviceConnected { get => _deviceConnected; set => Set(ref _deviceConnected, value); }
        public int BatteryLevel { get => _batteryLevel; set => Set(ref _batteryLevel, value); }
        public bool ShowConnectBluetoothIcon { get => _showConnectBluetoothIcon; set => Set(ref _showConnectBluetoothIcon, value); }
        public PressTypeSetting ButtonPressType
        {
            // Every step after Set runs on each assignment, whatever Set does. The value is saved,
            // persisted and then sent to the script by its enum name. The script call is not
            // awaited.
            get => _buttonPressType; set
            {
                Set(ref _buttonPressType, value);
                _settings.Settings.PressType = value;
                _settings.UpdateSettings();
                _jsRuntime.InvokeVoidAsync("setPressType", value.ToString());
            }
        }
        public bool DisconnectBluetoothWhenScreenLocked
        {
            get => _disconnectBluetoothWhenScreenLocked; set
            {
                Set(ref _disconnectBluetoothWhenScreenLocked, value);
                _settings.Settings.DisconnectBlutoothWhenScreenLocked = value;
                _settings.UpdateSettings();
            }
        }

        /// <summary>
        /// Repeated calls return early. The flag is set only after both script calls succeed, so if
        /// either throws, the next call tries again.
        /// </summary>
        public async Task Initialize()
        {
            if (_initialized)
            {
                return;
            }
            await _jsRuntime.InvokeVoidAsync("setBluetoothObjectReference", _reference);
            // The icon visibility is decided by the script and read back here.
            // ConnectionStatusChanged asks again on every change.
            ShowConnectBluetoothIcon = await _jsRuntime.InvokeAsync<bool>("shouldDisplayBluetoothIcon");
            _initialized = true;
        }

        [JSInvokable]
        public void UpdateBatteryLevel(int value)
        {
            BatteryLevel = value;
        }

        /// <summary>
        /// The script calls this when the link changes. It re-reads icon visibility and connection
        /// state, then raises a change for Connecting without changing its value.
        /// </summary>
        [JSInvokable]
        public async Task ConnectionStatusChanged()
        {
            ShowConnectBluetoothIcon = await _jsRuntime.InvokeAsync<bool>("shouldDisplayBluetoothIcon");
            DeviceConnected = await _jsRuntime.InvokeAsync<bool>("isDeviceConnected");
            RaisePropertyChanged(() => Connecting);            
        }
        /// <summary>
        /// The script reads the current in-memory value through this when it needs to decide
        /// whether to drop the link.
        /// </summary>
        [JSInvokable]
        public bool GetDisconnectBluetoothWhenScreenLocked()
        {
            return _disconnectBluetoothWhenScreenLocked;
        }

        /// <summary>
        /// Connecting is true only while the script's connect call runs, and finally clears it even
        /// when that call throws. In that case the exception propagates and the state below is not
        /// re-read. The battery level is fetched only when the script reports a live connection.
        /// </summary>
        public async Task Connect()
        {
            Connecting = true;
            try
            {
                await _jsRuntime.InvokeVoidAsync("connectAinaButton");
            }
            finally
            {
                Connecting = false;
            }
            DeviceConnected = await _jsRuntime.InvokeAsync<bool>("isDeviceConnected");
            if (DeviceConnected)
            {
                BatteryLevel = await _jsRuntime.InvokeAsync<int>("getAinaBatteryLevel");
            }
        }

        public async Task TestConnection()
        {
            await _jsRuntime.InvokeVoidAsync("blinkLights", new int[] { 2, 4 }, 20, 250);
        }

        /// <summary>
        /// Connection state is read back from the script rather than assumed false, so a failed
        /// disconnect still shows correctly.
        /// </summary>
        public async Task Disconnect()
        {
            await _jsRuntime.InvokeVoidAsync("disconnectAinaButton");
            DeviceConnected = await _jsRuntime.InvokeAsync<bool>("isDeviceConnected");
        }
    }
}
