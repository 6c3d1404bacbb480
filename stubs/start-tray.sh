#!/usr/bin/env bash
# The tray's start: builds the tray, its helper and their stand-ins, lays out the install folder (install/ at
# the project root; the tray's paths are relative to it), installs the stand-in tracking service (its
# ImagePath in Mono's registry), stops one left running by an earlier start, and starts the tray there.
set -euo pipefail
cd "$(dirname "$0")/.."
for project in PridaRen/PridaRen.csproj OXR_Configurator/Elevator.csproj \
  stubs/TrackingService/TrackingService.csproj stubs/ControlPanel/ControlPanel.csproj; do
  dotnet build -nologo -v q "$project"
done

install="$PWD/install"
assets="$install/UnityApp/Evtator Control Panel_Data/StreamingAssets"
if [ -f "$assets/Elevator.exe" ]; then
  mono "$assets/Elevator.exe" STOPSERVICE
fi
rm -rf "$install"
mkdir -p "$assets" "$install/TrackingService"
cp -r PridaRen/bin/Debug/net48/. "$install/"
cp -r stubs/ControlPanel/bin/Debug/net48/. "$install/UnityApp/"
cp -r OXR_Configurator/bin/Debug/net48/. "$assets/"
cp -r stubs/TrackingService/bin/Debug/net48/. "$install/TrackingService/"
# Mono 6.8 ignores MONO_IOMAP: Process.Start turns backslashes into folders, but File.Exists takes the
# name as written, so the Control Panel the tray checks for is also there under that name.
ln -s "UnityApp/Evtator Control Panel.exe" "$install/UnityApp\\Evtator Control Panel.exe"
echo '{"devices": [], "notification": ""}' > "$install/TrackingService/devices.json"
mono "$install/TrackingService/TrackingService.exe" install

cd "$install"
if [ -n "${DISPLAY:-}" ]; then
  MONO_IOMAP=all exec mono PridaRen.exe
else
  MONO_IOMAP=all exec xvfb-run -a mono PridaRen.exe
fi
