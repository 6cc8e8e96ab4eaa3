#!/usr/bin/env bash
# AVS stand-in (stubs/AVS): starts the stand-in of the AVS system's Oracle database, a private
# PostgreSQL cluster under a folder with the AVS tables, the Oracle compatibility schema and the
# sample rows, behind pgbouncer (auth_type any, so the program's own login is accepted unread) and
# oraproxy.py (names unnamed subqueries in FROM).
#   avs.sh start <folder> <port>   creates and loads the cluster on the first start, then listens
#                                  on 127.0.0.1:<port> (database avs)
#   avs.sh stop <folder>           ends the proxy, pgbouncer and PostgreSQL
# As root, PostgreSQL and pgbouncer run as the user postgres (they refuse root).
set -euo pipefail
cmd=${1:?start|stop}
dir=$(realpath -m "${2:?folder}")
here=$(cd "$(dirname "$0")" && pwd)
pgbin=$(ls -d /usr/lib/postgresql/*/bin 2>/dev/null | sort -V | tail -1)
for tool in "$pgbin/initdb" /usr/sbin/pgbouncer "$(command -v pg_config || true)" "$(command -v gcc || true)" "$(command -v python3 || true)"; do
  [ -x "$tool" ] || { echo "avs.sh: ${tool:-a tool} missing (apt-get install postgresql postgresql-server-dev-all pgbouncer gcc python3; the program needs unixodbc odbc-postgresql)" >&2; exit 3; }
done
as_owner() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }

case $cmd in
start)
  port=${3:?port}
  mkdir -p "$dir"
  [ "$(id -u)" = 0 ] && chown postgres "$dir"
  if [ ! -d "$dir/data" ]; then
    gcc -shared -fPIC -O2 -I"$(pg_config --includedir-server)" -o "$dir/oranumber.so" "$here/oranumber.c"
    as_owner "$pgbin/initdb" -D "$dir/data" -A trust -U avs -E UTF8 --locale=C >"$dir/initdb.log"
    load=1
  fi
  as_owner "$pgbin/pg_ctl" -D "$dir/data" -l "$dir/postgresql.log" -w start \
    -o "-p $port -k $dir/data -c listen_addresses='' -c shared_preload_libraries=$dir/oranumber.so" >/dev/null
  if [ -n "${load:-}" ]; then
    psql() { as_owner "$pgbin/psql" -X -q -v ON_ERROR_STOP=1 -h "$dir/data" -p "$port" -U avs "$@"; }
    psql -d postgres -c "CREATE DATABASE avs"
    psql -d avs -f "$here/oracompat.sql" -f "$here/schema.sql" -f "$here/sample.sql"
    psql -d avs -c "ALTER DATABASE avs SET search_path = oracompat, pg_catalog, public"
  fi
  cat >"$dir/pgbouncer.ini" <<INI
[databases]
avs = host=$dir/data port=$port dbname=avs user=avs
[pgbouncer]
listen_addr =
listen_port = $port
unix_socket_dir = $dir
auth_type = any
pool_mode = session
ignore_startup_parameters = extra_float_digits
pidfile = $dir/pgbouncer.pid
logfile = $dir/pgbouncer.log
INI
  as_owner /usr/sbin/pgbouncer -d -q "$dir/pgbouncer.ini"
  nohup python3 "$here/oraproxy.py" "$port" "$dir/.s.PGSQL.$port" >"$dir/oraproxy.log" 2>&1 &
  echo $! >"$dir/oraproxy.pid"
  for _ in $(seq 50); do (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && exit 0; sleep 0.1; done
  echo "avs.sh: the proxy does not listen on $port" >&2; exit 4
  ;;
stop)
  [ -f "$dir/oraproxy.pid" ] && kill "$(cat "$dir/oraproxy.pid")" 2>/dev/null || true
  [ -f "$dir/pgbouncer.pid" ] && kill "$(cat "$dir/pgbouncer.pid")" 2>/dev/null || true
  [ -f "$dir/data/postmaster.pid" ] && as_owner "$pgbin/pg_ctl" -D "$dir/data" -m fast -w stop >/dev/null || true
  ;;
*) echo "avs.sh: start <folder> <port> | stop <folder>" >&2; exit 2 ;;
esac
