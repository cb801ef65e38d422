#!/usr/bin/env bash
# Builds and starts BrivoRia under Mono. Without a DISPLAY it runs on a new Xvfb screen with a
# tray (trayer) that holds its icon.
set -euo pipefail
cd "$(dirname "$0")"
# Windows always has the current user's Run key (the settings dialog reads it); Mono's registry
# starts without it.
mkdir -p ~/.mono/registry/CurrentUser/software/microsoft/windows/currentversion/run
dotnet build 006_BrivoRia/BrivoRia.csproj -v q -nologo
export MONO_IOMAP=all
app="$PWD/006_BrivoRia/bin/Debug/net48/BrivoRia.exe"
if [ -n "${DISPLAY:-}" ]; then
  exec mono "$app"
fi
exec xvfb-run -a -s "-screen 0 1280x800x24" bash -c "trayer --edge top --align right --widthtype pixel --width 100 --height 24 --transparent false & sleep 1; exec mono '$app'"
