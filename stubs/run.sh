#!/usr/bin/env bash
# Starts the program against the stand-in sensor:  bash stubs/run.sh TYPE [ADDRESS]
# TYPE is the sensor's type code (971 pH, 976 ORP, 952 EC, 702 salinity, 901 DO, 101 T,
# 930 turbidity, 1001 CO2, 836 corrosion); ADDRESS defaults to 1. Builds, then runs the
# stand-in sensor (stubs/sensor.py) on /dev/ttyUSB5 in the foreground, where a line
# "index=value" changes a reading, and the program through the stand-in launcher with the
# pseudo-terminal shim preloaded, under xvfb-run when there is no display. Ctrl-C ends both.
set -e
cd "$(dirname "$0")/.."
dotnet build stubs/Launcher -nologo -v q
gcc -shared -fPIC -o stubs/ptyshim.so stubs/ptyshim.c -ldl
port=/dev/ttyUSB5
exe=$PWD/stubs/Launcher/bin/Debug/net48/Launcher.exe
rm -f $port
xvfb=; [ -n "$DISPLAY" ] || xvfb="xvfb-run -a"
(while [ ! -e $port ]; do sleep 0.2; done
 LD_PRELOAD=$PWD/stubs/ptyshim.so exec $xvfb mono "$exe") &
trap 'pkill -f "$exe" || true' EXIT
python3 stubs/sensor.py --type "${1:-971}" --address "${2:-1}" --port $port
