#!/usr/bin/env bash
# Stops the SQL Server stand-in used to run this library here and the PostgreSQL cluster that
# start.sh started for it. Settings: AR_PG_PORT (default 55432), AR_SQL_PORT (default 14333).
set -uo pipefail
PG_PORT="${AR_PG_PORT:-55432}"
SQL_PORT="${AR_SQL_PORT:-14333}"
DATA="/tmp/ar-pg-$PG_PORT"
RUN="/tmp/ar-sql-$SQL_PORT"
PGBIN="$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)"
if [ -f "$RUN.pid" ]; then
  kill "$(cat "$RUN.pid")" 2>/dev/null
  rm -f "$RUN.pid"
fi
if [ -f "$DATA/postmaster.pid" ]; then
  if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$PGBIN/pg_ctl" -D "$DATA" -m fast -w stop >/dev/null
  else "$PGBIN/pg_ctl" -D "$DATA" -m fast -w stop >/dev/null; fi
fi
exit 0
