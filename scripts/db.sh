#!/bin/bash
# Starts or stops the database: MariaDB with its data under run/db (a socket only, no TCP port), the
# database dormenia_db made anew and loaded from database/*.sql in file-name order (each file through
# the mariadb client, so DELIMITER works), and the SQL Server stand-in (stubs/SqlServer) in front of it
# on 127.0.0.1:14330 (README, Ports).
# Usage: scripts/db.sh start|stop
set -e
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
RUN="$ROOT/run/db"
PATH="$PATH:/usr/sbin"
SOCK="$RUN/mariadb.sock"
PORT=14330
case "$1" in
start)
    "$0" stop
    mkdir -p "$RUN"
    if [ ! -d "$RUN/data/mysql" ]; then
        mariadb-install-db --no-defaults --user=root --datadir="$RUN/data" --skip-test-db \
            --auth-root-authentication-method=socket > "$RUN/install.log" 2>&1 || { cat "$RUN/install.log" >&2; exit 1; }
    fi
    setsid mariadbd --no-defaults --user=root --datadir="$RUN/data" --socket="$SOCK" --skip-networking \
        --pid-file="$RUN/mariadb.pid" --log-error="$RUN/mariadb.log" --character-set-server=utf8mb4 \
        --collation-server=utf8mb4_general_ci < /dev/null > /dev/null 2>&1 &
    for i in $(seq 1 60); do
        mariadb-admin --no-defaults --socket="$SOCK" -uroot ping > /dev/null 2>&1 && break
        sleep 0.5
    done
    mariadb-admin --no-defaults --socket="$SOCK" -uroot ping > /dev/null || { cat "$RUN/mariadb.log" >&2; exit 1; }
    SQL="mariadb --no-defaults --socket=$SOCK -uroot"
    $SQL -e "DROP DATABASE IF EXISTS dormenia_db; CREATE DATABASE dormenia_db;
        CREATE USER IF NOT EXISTS 'dormenia'@'localhost' IDENTIFIED BY 'dormenia';
        GRANT ALL ON dormenia_db.* TO 'dormenia'@'localhost';"
    for f in "$ROOT"/database/*.sql; do
        [ -e "$f" ] || continue
        $SQL dormenia_db < "$f" || { echo "loading $f failed" >&2; exit 1; }
    done
    dotnet build -v q -nologo "$ROOT/stubs/SqlServer/SqlServer.csproj" -o "$RUN/sqlserver" > "$RUN/build.log" 2>&1 \
        || { cat "$RUN/build.log" >&2; exit 1; }
    setsid dotnet "$RUN/sqlserver/SqlServer.dll" $PORT \
        "Server=$SOCK;Protocol=Unix;User ID=dormenia;Password=dormenia;Database=dormenia_db" \
        < /dev/null > "$RUN/sqlserver.log" 2>&1 &
    echo $! > "$RUN/sqlserver.pid"
    for i in $(seq 1 60); do
        (echo > /dev/tcp/127.0.0.1/$PORT) 2> /dev/null && break
        sleep 0.5
    done
    (echo > /dev/tcp/127.0.0.1/$PORT) 2> /dev/null || { echo "the SQL Server stand-in does not answer" >&2; cat "$RUN/sqlserver.log" >&2; exit 1; }
    echo "MariaDB runs on $SOCK; the SQL Server stand-in serves 127.0.0.1,$PORT (dormenia_db)"
    ;;
stop)
    if [ -f "$RUN/sqlserver.pid" ]; then
        kill "$(cat "$RUN/sqlserver.pid")" 2> /dev/null || true
        rm -f "$RUN/sqlserver.pid"
    fi
    if [ -f "$RUN/mariadb.pid" ]; then
        mariadb-admin --no-defaults --socket="$SOCK" -uroot shutdown 2> /dev/null || kill "$(cat "$RUN/mariadb.pid")" 2> /dev/null || true
        for i in $(seq 1 40); do [ -f "$RUN/mariadb.pid" ] || break; sleep 0.5; done
    fi
    ;;
*)
    echo "usage: $0 start|stop" >&2; exit 2 ;;
esac
