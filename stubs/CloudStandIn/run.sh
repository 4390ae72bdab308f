#!/usr/bin/env bash
# Starts the WELTADOR Cloud stand-in in the foreground (builds it first when it is not built); Ctrl+C or kill stops it.
# Usage: stubs/CloudStandIn/run.sh [PORT=8095] [KEYS_DIR=/tmp/weltador-cloud-keys] [SESSION_SECONDS=3600]
set -e
here="$(cd "$(dirname "$0")" && pwd)"
exe="$here/bin/Debug/net48/CloudStandIn.exe"
[ -f "$exe" ] || dotnet build "$here/CloudStandIn.csproj" >/dev/null
exec mono "$exe" -port "${1:-8095}" -keys "${2:-/tmp/weltador-cloud-keys}" -sessionSeconds "${3:-3600}"
