#!/usr/bin/env bash
# Starts the stand-ins (stubs/start-stand-ins.sh: SQL Server on 127.0.0.1:1433, a scale on
# 127.0.0.1:8899, both under standin-data/), builds BrivoRia and starts it under Mono. Without a
# DISPLAY it runs on a new Xvfb screen with a tray (trayer) that holds its icon.
set -euo pipefail
cd "$(dirname "$0")"
./stubs/start-stand-ins.sh standin-data
trap 'kill $(cat standin-data/pids) 2>/dev/null || true' EXIT
# Windows always has the current user's Run key (the settings dialog reads it); Mono's registry
# starts without it.
mkdir -p ~/.mono/registry/CurrentUser/software/microsoft/windows/currentversion/run
dotnet build 006_BrivoRia/BrivoRia.csproj -v q -nologo
app="$PWD/006_BrivoRia/bin/Debug/net48/BrivoRia.exe"
if [ -n "${DISPLAY:-}" ]; then
  mono "$app"
else
  xvfb-run -a -s "-screen 0 1280x800x24" bash -c "trayer --edge top --align right --widthtype pixel --width 100 --height 24 --transparent false & sleep 1; exec mono '$app'"
fi
