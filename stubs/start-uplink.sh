#!/usr/bin/env bash
# Starts the console uplink (WeltadorCloudUplinkServer.exe) on this machine with the stand-ins it needs:
# the Application Server stand-in (stubs/mariadb, 127.0.0.1:33061), the key material (stubs/make-cloud-keys.sh:
# key container WeltadorUplinkKey, system certificate of DEMO, ITAS certificate) and the WELTADOR Cloud stand-in
# (stubs/CloudStandIn, 127.0.0.1:8095), then the uplink with stubs/uplink-DEMO.xml (script endpoint
# http://127.0.0.1:8091/DEMO/script). Extra arguments go to the uplink (e.g. -logToFile). Enter stops it;
# the Cloud stand-in started here is stopped with it.
# Usage: bash stubs/start-uplink.sh [-logToConsole] [-logToFile]
set -e
cd "$(dirname "$0")/.."
ROOT="$PWD"
KEYS_DIR=/tmp/weltador-cloud-keys
dotnet build -v q Weltador.Cloud.Uplink.ConsoleApplication/WeltadorCloudUplinkServer.csproj >/dev/null
bash stubs/mariadb/start.sh
bash stubs/make-cloud-keys.sh DEMO WeltadorUplinkKey "$KEYS_DIR"
if ! (exec 3<>/dev/tcp/127.0.0.1/8095) 2>/dev/null; then
    bash stubs/CloudStandIn/run.sh 8095 "$KEYS_DIR" >/tmp/weltador-cloud-standin.log 2>&1 &
    CLOUD_PID=$!
    trap 'kill $CLOUD_PID 2>/dev/null' EXIT
    for i in $(seq 1 240); do (exec 3<>/dev/tcp/127.0.0.1/8095) 2>/dev/null && break; sleep 0.25; done
    echo "WELTADOR Cloud stand-in running on 127.0.0.1:8095 (log /tmp/weltador-cloud-standin.log)"
fi
cd bin/programs
mono WeltadorCloudUplinkServer.exe "$@" -configFile "$ROOT/stubs/uplink-DEMO.xml"
