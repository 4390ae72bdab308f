#!/usr/bin/env bash
# Stand-in for the WELTADOR Application Server: starts a private MariaDB (sql_mode=ORACLE) with its own
# data folder (stubs/mariadb/data) on a loopback port, no system service, and creates the application
# account. Port: WELTADOR_MARIADB_PORT (default 33061). Account: weltador / weltador, database weltador.
# The Application Server URL for it: http://127.0.0.1:<port>/weltador. Stop it with stop.sh.
set -e
cd "$(dirname "$0")"
PORT="${WELTADOR_MARIADB_PORT:-33061}"
DATA="$PWD/data"
RUN="$PWD/run"
SOCK="$RUN/mariadb.sock"
mkdir -p "$RUN"
if mariadb-admin --no-defaults --socket="$SOCK" -uroot ping >/dev/null 2>&1; then
  echo "MariaDB already running on 127.0.0.1:$PORT"
  exit 0
fi
if [ ! -d "$DATA/mysql" ]; then
  mariadb-install-db --no-defaults --datadir="$DATA" --user="$(id -un)" \
    --auth-root-authentication-method=normal --skip-test-db >"$RUN/install.log" 2>&1
fi
mariadbd --no-defaults --datadir="$DATA" --user="$(id -un)" --socket="$SOCK" --pid-file="$RUN/mariadb.pid" \
  --port="$PORT" --bind-address=127.0.0.1 --skip-name-resolve --sql-mode=ORACLE \
  --log-error="$RUN/mariadb.log" >/dev/null 2>&1 </dev/null &
PID=$!
for i in $(seq 1 60); do
  mariadb-admin --no-defaults --socket="$SOCK" -uroot ping >/dev/null 2>&1 && break
  kill -0 "$PID" 2>/dev/null || break
  sleep 0.5
done
if ! mariadb-admin --no-defaults --socket="$SOCK" -uroot ping >/dev/null 2>&1; then
  echo "MariaDB did not start (port $PORT taken?); see $RUN/mariadb.log:" >&2
  tail -5 "$RUN/mariadb.log" >&2
  exit 1
fi
mariadb --no-defaults --socket="$SOCK" -uroot <<SQL
CREATE DATABASE IF NOT EXISTS weltador;
CREATE USER IF NOT EXISTS 'weltador'@'%' IDENTIFIED BY 'weltador';
GRANT ALL PRIVILEGES ON weltador.* TO 'weltador'@'%';
SQL
echo "MariaDB running on 127.0.0.1:$PORT (database weltador, account weltador)"
