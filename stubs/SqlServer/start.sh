#!/usr/bin/env bash
# Starts the SQL Server stand-in used to run this library here: a PostgreSQL cluster of its own
# (the stand-in hands the work to it) and the stand-in, which speaks TDS on loopback.
# Settings: AR_PG_PORT (PostgreSQL, default 55432), AR_SQL_PORT (stand-in, default 14333).
# Runs as root (PostgreSQL then runs as the postgres user); does nothing for what already runs.
set -euo pipefail
HERE="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
PG_PORT="${AR_PG_PORT:-55432}"
SQL_PORT="${AR_SQL_PORT:-14333}"
export AR_PG_PORT="$PG_PORT" AR_SQL_PORT="$SQL_PORT"
DATA="/tmp/ar-pg-$PG_PORT"
RUN="/tmp/ar-sql-$SQL_PORT"
PGBIN="$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)"

as_pg() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }
port_open() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

# PostgreSQL, its own cluster on loopback, trust auth
if ! port_open "$PG_PORT"; then
  if [ ! -f "$DATA/PG_VERSION" ]; then
    mkdir -p "$DATA"
    [ "$(id -u)" = 0 ] && chown postgres:postgres "$DATA"
    chmod 700 "$DATA"
    as_pg "$PGBIN/initdb" -D "$DATA" -U postgres --auth=trust -E UTF8 --locale=C.UTF-8 >"$DATA.initdb.log" 2>&1 \
      || as_pg "$PGBIN/initdb" -D "$DATA" -U postgres --auth=trust -E UTF8 --no-locale >"$DATA.initdb.log" 2>&1
  fi
  as_pg "$PGBIN/pg_ctl" -D "$DATA" -l "$DATA/server.log" -w -t 60 \
    -o "-c listen_addresses=127.0.0.1 -p $PG_PORT -c unix_socket_directories=$DATA" start >/dev/null
fi

# the stand-in
if port_open "$SQL_PORT"; then
  exit 0
fi
dotnet build "$HERE/SqlServer.csproj" -c Release -nologo -v q >"$RUN.build.log" 2>&1 || { cat "$RUN.build.log"; exit 1; }
nohup dotnet "$HERE/bin/Release/net10.0/SqlServer.dll" >"$RUN.log" 2>&1 </dev/null &
echo $! >"$RUN.pid"
for _ in $(seq 1 120); do
  port_open "$SQL_PORT" && exit 0
  kill -0 "$(cat "$RUN.pid")" 2>/dev/null || { cat "$RUN.log"; exit 1; }
  sleep 0.5
done
echo "stand-in did not start listening on $SQL_PORT" >&2; cat "$RUN.log" >&2; exit 1
