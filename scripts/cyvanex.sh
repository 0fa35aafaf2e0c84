#!/bin/bash
# Starts or stops the stand-ins for the outside servers CyvaNex (004/005) calls (README, Stand-ins):
# each a .NET 10 program in stubs/NAME, built into run/cyvanex/NAME and started on 127.0.0.1 with its
# port and the folder where it records what it receives (run/cyvanex) as arguments.
# Usage: scripts/cyvanex.sh start|stop
set -e
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
RUN="$ROOT/run/cyvanex"
# NAME:PORT of each stand-in
STANDINS="SmsGateway:8711"
case "$1" in
start)
    "$0" stop
    mkdir -p "$RUN"
    for s in $STANDINS; do
        NAME=${s%%:*}; PORT=${s##*:}
        dotnet build -v q -nologo "$ROOT/stubs/$NAME/$NAME.csproj" -o "$RUN/$NAME" > "$RUN/$NAME.build.log" 2>&1 \
            || { cat "$RUN/$NAME.build.log" >&2; exit 1; }
        setsid dotnet "$RUN/$NAME/$NAME.dll" $PORT "$RUN" < /dev/null > "$RUN/$NAME.log" 2>&1 &
        echo $! > "$RUN/$NAME.pid"
    done
    for s in $STANDINS; do
        NAME=${s%%:*}; PORT=${s##*:}
        for i in $(seq 1 60); do
            (echo > /dev/tcp/127.0.0.1/$PORT) 2> /dev/null && break
            sleep 0.5
        done
        (echo > /dev/tcp/127.0.0.1/$PORT) 2> /dev/null || { echo "$NAME does not answer" >&2; cat "$RUN/$NAME.log" >&2; exit 1; }
        echo "$NAME serves 127.0.0.1:$PORT"
    done
    ;;
stop)
    for f in "$RUN"/*.pid; do
        [ -e "$f" ] || continue
        kill "$(cat "$f")" 2> /dev/null || true
        rm -f "$f"
    done
    ;;
*)
    echo "usage: $0 start|stop" >&2; exit 2 ;;
esac
