#!/bin/bash
# Starts or stops GarvaRix (006): lays the site from the build output into run/garvarix and serves it
# with fastcgi-mono-server4 behind nginx on http://127.0.0.1:8085 (README, Ports).
# Usage: scripts/garvarix.sh start|stop   (build first: dotnet build BackEnd.sln)
set -e
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
RUN="$ROOT/run/garvarix"
case "$1" in
start)
    "$0" stop
    mkdir -p "$RUN/site/bin" "$RUN/tmp"
    cp "$ROOT"/GarvaRix/site/* "$RUN/site/"
    cp "$ROOT"/GarvaRix/bin/Debug/net48/*.dll "$RUN/site/bin/"
    sed "s#RUN#$RUN#g" "$ROOT/GarvaRix/nginx.conf" > "$RUN/nginx.conf"
    MONO_IOMAP=all setsid fastcgi-mono-server4 /applications=/:"$RUN/site" /socket=tcp:127.0.0.1:9005 \
        /logfile="$RUN/fastcgi.log" /loglevels=Error > "$RUN/fastcgi.out" 2>&1 < /dev/null &
    echo $! > "$RUN/fastcgi.pid"
    nginx -c "$RUN/nginx.conf"
    # The first request compiles the site; wait until it answers.
    for i in $(seq 1 120); do
        curl -sf "http://127.0.0.1:8085/Service1.svc?wsdl" > /dev/null && break
        sleep 1
    done
    curl -sf "http://127.0.0.1:8085/Service1.svc?wsdl" > /dev/null || { echo "GarvaRix does not answer" >&2; cat "$RUN"/fastcgi.* >&2; exit 1; }
    echo "GarvaRix serves http://127.0.0.1:8085/Transferkey.svc and /Service1.svc"
    ;;
stop)
    [ -f "$RUN/nginx.pid" ] && nginx -c "$RUN/nginx.conf" -s stop 2>/dev/null || true
    for i in $(seq 1 40); do [ -f "$RUN/nginx.pid" ] || break; sleep 0.25; done
    if [ -f "$RUN/fastcgi.pid" ]; then
        PID="$(cat "$RUN/fastcgi.pid")"
        kill -- -"$PID" 2>/dev/null || kill "$PID" 2>/dev/null || true
        # a restart binds the same port: wait until the old server is gone
        for i in $(seq 1 40); do kill -0 "$PID" 2>/dev/null || break; sleep 0.25; done
        rm -f "$RUN/fastcgi.pid"
    fi
    ;;
*)
    echo "usage: $0 start|stop" >&2; exit 2 ;;
esac
