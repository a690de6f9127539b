#!/usr/bin/env bash
# Starts the project's own PostgreSQL cluster on 127.0.0.1:55432, as the postgres user, unless it already answers.
set -euo pipefail
PGPORT=${PGPORT:-55432}
PGDATA=${PGDATA:-/tmp/brimedor-pgdata}
BIN=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)
"$BIN/pg_isready" -q -h 127.0.0.1 -p "$PGPORT" && exit 0
AS=()
[ "$(id -u)" = 0 ] && AS=(runuser -u postgres --)
if [ ! -s "$PGDATA/PG_VERSION" ]; then
  mkdir -p "$PGDATA"
  [ "$(id -u)" = 0 ] && chown postgres "$PGDATA"
  "${AS[@]}" "$BIN/initdb" -D "$PGDATA" -U postgres --auth=trust >/dev/null
fi
"${AS[@]}" "$BIN/pg_ctl" -D "$PGDATA" -l "$PGDATA/server.log" -w \
  -o "-p $PGPORT -k /tmp -c listen_addresses=127.0.0.1" start >/dev/null
