// Stand-in (stubs/) for the Electron shell's bridge: window, tray, updates, analytics, sign-in and the
// panic-button device. Every function records what it was asked in window.host.calls; sign-in calls
// go to the sign-in stand-in (auth.example); the .NET references it is handed are kept in window.host
// so a run can play the tray, the device and the system events by calling their [JSInvokable] methods.
(function () {
    const host = window.host = {
        calls: [], tray: null, updates: null, alertRaiser: null, bluetooth: null,
        device: { connected: false, battery: 87, pressType: null, blinks: [] }
    };
    const auth = 'https://auth.example';
    let signIn = {};

    function define(name, body) {
        window[name] = function () {
            host.calls.push({ name: name, args: Array.from(arguments).map(a => a && a.invokeMethodAsync ? '[ref]' : a) });
            return body ? body.apply(null, arguments) : undefined;
        };
    }

    // What the shell would show in a native dialog or an outside window, shown as a note in the page.
    function note(text) {
        const element = document.createElement('div');
        element.textContent = text;
        element.className = 'hostNote';
        element.style.cssText = 'position:fixed;right:12px;bottom:' + (12 + 44 * document.querySelectorAll('.hostNote').length) + 'px;background:#262626;color:#fff;padding:10px 14px;z-index:100;max-width:420px;';
        document.body.appendChild(element);
        setTimeout(() => element.remove(), 6000);
    }

    async function post(path, body) {
        try {
            const response = await fetch(auth + path, { method: 'POST', headers: { 'Content-Type': 'application/json' }, body: JSON.stringify(body) });
            const json = await response.json();
            return json.result || 'ERROR' + json.message;
        } catch (e) {
            return 'ERROR' + 'The sign-in service cannot be reached.';
        }
    }

    define('setTitle', version => document.title = 'QUALARA ' + version);
    define('getPlatform', () => 'win32');
    define('getDeviceId', () => localStorage.getItem('hostDeviceId') || (localStorage.setItem('hostDeviceId', crypto.randomUUID()), localStorage.getItem('hostDeviceId')));
    define('bringToFront', () => window.focus());
    define('logout');
    define('launchBrowser', url => note('Opening in the browser: ' + url));
    define('showMessage', (title, content) => note(title + ': ' + content));
    define('checkForUpdates', () => note('No updates available.'));
    define('updatesTurnOn', () => host.updates = true);
    define('updatesTurnOff', () => host.updates = false);
    define('updateTrayMenu', (alertTypes, silentAlertTypes, activeAlerts, tags, other) =>
        host.tray = { alertTypes, silentAlertTypes, activeAlerts, tags, other });

    ['invokeElectronApiMethod', 'endAlertClick', 'openChatClick', 'raiseAlertButtonClick', 'alertEndedFromChatView', 'synchronizeButtonClicked',
        'clearRememberedUserClicked', 'bluetoothConnectClick', 'bluetoothDisconnectClick'].forEach(name => define(name));

    define('login', async (username, password, ref) => {
        signIn = { username, password };
        await ref.invokeMethodAsync('SetLoginResult', await post('/stub/login', { username, password }));
    });
    define('loginWithNewPassword', async (newPassword, ref) =>
        await ref.invokeMethodAsync('SetLoginResult', await post('/stub/new-password', { username: signIn.username, password: signIn.password, newPassword })));
    define('requestPasswordReset', async (username, ref) => {
        signIn = { username };
        await ref.invokeMethodAsync('SetPasswordResetResult', await post('/stub/forgot-password', { username }));
    });
    define('resetPassword', async (newPassword, code, ref) =>
        await ref.invokeMethodAsync('SetPasswordResetResult', await post('/stub/reset-password', { username: signIn.username, newPassword, code })));

    // The SSO window: the identity provider's page in a frame, which hands back the code.
    define('openSsoWindow', (url, ref) => {
        document.getElementById('ssoWindow')?.remove();
        const frame = document.createElement('iframe');
        frame.id = 'ssoWindow';
        frame.src = url;
        frame.style.cssText = 'position:fixed;top:10%;left:25%;width:50%;height:60%;background:#fff;border:2px solid #595959;z-index:50;';
        document.body.appendChild(frame);
        window.addEventListener('message', function received(event) {
            if (!event.data || !event.data.ssoCode) return;
            window.removeEventListener('message', received);
            frame.remove();
            ref.invokeMethodAsync('ReceiveSsoCode', event.data.ssoCode);
        });
    });

    define('setAlertRaiser', ref => host.alertRaiser = ref);
    define('setBluetoothObjectReference', ref => host.bluetooth = ref);

    // The panic-button device.
    async function statusChanged() {
        if (!host.bluetooth) return;
        await host.bluetooth.invokeMethodAsync('ConnectionStatusChanged');
        if (host.device.connected) await host.bluetooth.invokeMethodAsync('UpdateBatteryLevel', host.device.battery);
    }
    define('shouldDisplayBluetoothIcon', () => !host.device.connected);
    define('connectAinaButton', () => new Promise(resolve => setTimeout(() => {
        host.device.connected = true;
        resolve();
        setTimeout(statusChanged, 100);
    }, 800)));
    define('isDeviceConnected', () => host.device.connected);
    define('getAinaBatteryLevel', () => host.device.battery);
    define('disconnectAinaButton', () => {
        host.device.connected = false;
        setTimeout(statusChanged, 100);
    });
    define('blinkLights', (lights, count, interval) => host.device.blinks.push({ lights, count, interval }));
    define('setPressType', name => host.device.pressType = name);

    // Plays the device and the system: a button press, a battery change, a screen lock.
    host.pressButton = number => host.device.connected && host.alertRaiser.invokeMethodAsync('RaiseAlertFromButton', number);
    host.setBattery = level => {
        host.device.battery = level;
        return host.bluetooth.invokeMethodAsync('UpdateBatteryLevel', level);
    };
    host.lockScreen = async () => {
        if (host.device.connected && await host.bluetooth.invokeMethodAsync('GetDisconnectBluetoothWhenScreenLocked')) window.disconnectAinaButton();
    };
})();
