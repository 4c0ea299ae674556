#!/bin/sh
# Builds the project and starts the service under mono-service against the stand-ins of stubs/.
# Everything a run writes (registry, event log, reports, service lock) lands in run/.
# Ctrl+C (or SIGTERM) stops the service the way the service manager does.
# The check result of the LiveUpdate stand-in comes from LIVEUPDATE_CHECK_RESULT, e.g.
#   LIVEUPDATE_CHECK_RESULT=UPDATE_AVAILABLE ./start.sh
cd "$(dirname "$0")"
. stubs/setup.sh
port=${WEB_SERVICE_PORT:-8731}
out="$root/Velmetor.Service/bin/Debug/net48"
cp stubs/WeldaLioEngine/bin/Debug/net48/WeldaLioEngine.dll stubs/OOLiveUpdate/bin/Debug/net48/OOLiveUpdate.exe "$out/"

# The settings the bootstrapper reads (see the README).
csharp -e '
var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(Velmetor.Bootstrapper.Registry.SettingsClass.KeyPath);
key.SetValue("WebServiceUrl", "http://127.0.0.1:'"$port"'/WebService.asmx");
key.SetValue("DisableProxy", 0, Microsoft.Win32.RegistryValueKind.DWord);
key.SetValue("DoLiveUpdate", 1, Microsoft.Win32.RegistryValueKind.DWord);
key.SetValue("DoFullLogging", 1, Microsoft.Win32.RegistryValueKind.DWord);
key.SetValue("CredentialIdentifier", "local-credential");
key.SetValue("ComputerIdentifier", "local-computer");
key.Close();' -r:"$out/Velmetor.Bootstrapper.dll"

python3 stubs/webservice/server.py "$port" run/reports.jsonl &
server=$!
mono-service --no-daemon -l:"$root/run/service.lock" -d:"$out" "$out/Velmetor.Service.exe" &
service=$!
trap 'kill -TERM $service' INT TERM
wait $service || wait $service || true
kill $server
