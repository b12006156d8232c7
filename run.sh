#!/bin/bash
# Builds RxAutoTransmit, starts the SQL Server stand-in (db/schema.sql on a new database, then the
# data file given as $1) and the claims switch stand-in, prepares the working folder and runs the
# program once, then stops the stand-ins it started.
# Settings: WORK (working folder, default ./work), SQL_PORT (14330; it must match the connection
# string that config/advrxconfig.txt holds), SWITCH_PORT (18080), SWITCH_COVER (BINs the switch covers).
set -e
cd "$(dirname "$0")"
ROOT=$PWD
WORK=${WORK:-$ROOT/work}
SQL_PORT=${SQL_PORT:-14330}
SWITCH_PORT=${SWITCH_PORT:-18080}
BIN=bin/Release/net10.0
dotnet build RxAutoTransmit.slnx -c Release -v q -nologo
mkdir -p "$WORK"
DATA=()
[ -n "$1" ] && DATA=(--script "$(realpath "$1")")
wait_listening() { for _ in $(seq 100); do grep -q listening "$1" 2>/dev/null && return 0; sleep 0.1; done; cat "$1"; return 1; }
cd "$WORK"
dotnet "$ROOT/stubs/SqlServerStandIn/$BIN/SqlServerStandIn.dll" --port "$SQL_PORT" --db rx.db --script "$ROOT/db/schema.sql" "${DATA[@]}" > sqlserver.log 2>&1 &
SQL_PID=$!
[ -f claimsswitch.cfg ] || printf 'PORT=%s\nCOVER=%s\nCOPAY=5.00\n' "$SWITCH_PORT" "$SWITCH_COVER" > claimsswitch.cfg
dotnet "$ROOT/stubs/ClaimsSwitch/$BIN/ClaimsSwitch.dll" --http > claimsswitch.log 2>&1 &
SWITCH_PID=$!
trap 'kill $SQL_PID $SWITCH_PID 2>/dev/null' EXIT
wait_listening sqlserver.log
wait_listening claimsswitch.log
[ -f 'C:\BelmeRix\advrxconfig.txt' ] || cp "$ROOT/config/advrxconfig.txt" 'C:\BelmeRix\advrxconfig.txt'
printf '#!/bin/sh\nexec dotnet "%s" --rsi\n' "$ROOT/stubs/ClaimsSwitch/$BIN/ClaimsSwitch.dll" > 'RSI\rsiwcomm.exe'
chmod +x 'RSI\rsiwcomm.exe'
PATH="$ROOT/stubs/bin:$PATH" dotnet "$ROOT/src/RxAutoTransmit/$BIN/RxAutoTransmit.dll"
