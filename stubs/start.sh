#!/usr/bin/env bash
# Start command (stand-in setup, stubs/): builds the app, starts the stand-in server on
# https://127.0.0.1:5443 and opens Debian's Chromium, which plays the Electron window.
# PROFILE=<dir> picks the browser profile (a second one signs in a second user); NO_BROWSER=1 only serves.
set -e
cd "$(dirname "$0")/.."
dotnet build stubs/ServerStub/ServerStub.csproj
if ! curl -sk -o /dev/null https://127.0.0.1:5443/index.html; then
    dotnet run --no-build --project stubs/ServerStub/ServerStub.csproj > "${SERVER_LOG:-/tmp/qualara-server.log}" 2>&1 &
    until curl -sk -o /dev/null https://127.0.0.1:5443/index.html; do sleep 1; done
fi
[ -n "$NO_BROWSER" ] && exec tail -f "${SERVER_LOG:-/tmp/qualara-server.log}"
command -v chromium > /dev/null || { apt-get update && apt-get install -y chromium; }
exec chromium --no-sandbox --ignore-certificate-errors --no-first-run \
    --disable-background-networking --disable-component-update --disable-sync --autoplay-policy=no-user-gesture-required \
    --user-data-dir="${PROFILE:-$(mktemp -d)}" \
    --host-resolver-rules="MAP api.example 127.0.0.1:5443,MAP auth.example 127.0.0.1:5443,MAP ws2.prod.alerts.example 127.0.0.1:5443,MAP google.com 127.0.0.1:5443" \
    https://localhost:5443/index.html
