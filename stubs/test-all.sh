#!/usr/bin/env bash
# Builds the solution and runs every test (tests/), with the stand-ins the tests need.
set -e
cd "$(dirname "$0")/.."
dotnet build WeltadorCloudUplink.slnx
bash stubs/mariadb/start.sh
trap 'bash stubs/mariadb/stop.sh' EXIT
dotnet test tests/Weltador.Tests.csproj --no-build
