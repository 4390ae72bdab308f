#!/usr/bin/env bash
# Stops the private MariaDB that start.sh started (Application Server stand-in).
cd "$(dirname "$0")"
SOCK="$PWD/run/mariadb.sock"
mariadb-admin --no-defaults --socket="$SOCK" -uroot shutdown 2>/dev/null || true
