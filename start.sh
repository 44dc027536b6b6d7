#!/usr/bin/env bash
# Starts the program here with the stand-ins it needs: CUPS with a cups-pdf queue as the default
# printer, a socat pty pair whose user end is /dev/ttyUSB0, the sensor stand-in on the far end
# serving a working copy of the sample sensors, and the Settings.ini folder. What it started is
# stopped when the program exits.
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
work=${F500_WORK:-/tmp/f500}
mkdir -p "$work" /usr/share/F500BACnet
dotnet build "$root/src/F500BacNetEvaluation.csproj" -nologo -v q
dotnet build "$root/stubs/SensorSim/SensorSim.csproj" -nologo -v q
[ -f "$work/sensors.txt" ] || cp "$root/stubs/SensorSim/sensors.txt" "$work/sensors.txt"

pids=()
trap 'kill "${pids[@]}" 2>/dev/null || true' EXIT
cupsd_pid=$(bash "$root/scripts/printer.sh" | head -n 1)
[ -n "$cupsd_pid" ] && pids+=("$cupsd_pid")
socat pty,raw,echo=0,link=/dev/ttyUSB0 pty,raw,echo=0,link="$work/sensor-end" & pids+=($!)
for _ in $(seq 50); do [ -e /dev/ttyUSB0 ] && [ -e "$work/sensor-end" ] && break; sleep 0.1; done
mono "$root/stubs/SensorSim/bin/Debug/net48/SensorSim.exe" "$work/sensor-end" "$work/sensors.txt" > "$work/sensors.log" & pids+=($!)
echo "Sensor stand-in: $work/sensors.txt (requests in $work/sensors.log)"
mono "$root/src/bin/Debug/net48/F500BacNetEvaluation.exe"
