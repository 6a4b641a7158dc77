#!/usr/bin/env bash
# Starts the whole program here: the unit stand-in (stubs/ShifterUnit) behind a COM5 link that socat
# makes in the folder run/, and the tool in that folder. It builds first where nothing is built.
# Arguments, where given, are the unit's: rpm rod_sensor gear speed option_data version_x10 hardware_type.
set -eu
top=$(cd "$(dirname "$0")/.." && pwd)
tool=$top/src/bin/Debug/net48/Quick_Shifter_Settingtool.exe
unit=$top/stubs/ShifterUnit/bin/Debug/net48/ShifterUnit.exe
[ -f "$tool" ] || dotnet build "$top/src"
[ -f "$unit" ] || dotnet build "$top/stubs/ShifterUnit"
mkdir -p "$top/run"
cd "$top/run"
rm -f COM5
socat PTY,link=COM5,raw,echo=0 EXEC:"mono $unit ${*:-5000 600 3 61 0 23 1}" &
socat=$!
trap 'kill $socat' EXIT
while [ ! -e COM5 ]; do sleep 0.1; done
mono "$tool"
