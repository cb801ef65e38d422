#!/usr/bin/env bash
# Builds and starts the stand-ins in the background and waits until they listen. Everything goes
# into the folder given (default standin-data): the SQL Server stand-in on 127.0.0.1:1433 (login
# brivo/brivo, its databases, sqlserver.log) and the scale stand-in on 127.0.0.1:8899 (its sales
# file sales.txt, scale.log). Their process ids go to pids.
set -euo pipefail
cd "$(dirname "$0")/.."
data="$(mkdir -p "${1:-standin-data}" && cd "${1:-standin-data}" && pwd)"
touch "$data/sales.txt"
dotnet build stubs/SqlServerStandIn -v q -nologo
dotnet build stubs/ScaleStandIn -v q -nologo
dotnet stubs/SqlServerStandIn/bin/Debug/net10.0/SqlServerStandIn.dll --data "$data" > "$data/sqlserver.log" 2>&1 &
echo $! > "$data/pids"
dotnet stubs/ScaleStandIn/bin/Debug/net10.0/ScaleStandIn.dll --sales "$data/sales.txt" > "$data/scale.log" 2>&1 &
echo $! >> "$data/pids"
for port in 1433 8899; do
  for i in $(seq 1 50); do
    (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null && break
    [ "$i" = 50 ] && { echo "stand-in on port $port did not start" >&2; exit 1; }
    sleep 0.2
  done
done
