#!/bin/bash
# Starts or stops MineRia (007), the encoder service, with the stand-in encoder: it starts the database
# and GarvaRix first when they do not answer yet, then runs MineRia.exe under Mono in run/mineria,
# serving net.tcp://127.0.0.1:8701/MineRia and net.tcp://127.0.0.1:8702/AcsysconnectControlService
# (README, Ports). A key is presented to the stand-in encoder by writing run/mineria/encoder-key.xml.
# Usage: scripts/mineria.sh start|stop   (build first: dotnet build BackEnd.sln)
set -e
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
RUN="$ROOT/run/mineria"
answers() { (echo > /dev/tcp/127.0.0.1/$1) 2> /dev/null; }
case "$1" in
start)
    "$0" stop
    answers 14330 || "$ROOT/scripts/db.sh" start
    answers 8085 || "$ROOT/scripts/garvarix.sh" start
    mkdir -p "$RUN"
    rm -f "$RUN/encoder-key.xml"
    cd "$RUN"
    ENCODER_KEY_FILE="$RUN/encoder-key.xml" MONO_IOMAP=all setsid mono "$ROOT/MineRia/bin/Debug/net48/MineRia.exe" \
        < /dev/null > "$RUN/mineria.log" 2>&1 &
    echo $! > "$RUN/mineria.pid"
    for i in $(seq 1 60); do
        answers 8701 && answers 8702 && break
        kill -0 "$(cat "$RUN/mineria.pid")" 2> /dev/null || break
        sleep 0.5
    done
    answers 8701 && answers 8702 || { echo "MineRia does not answer" >&2; cat "$RUN/mineria.log" >&2; exit 1; }
    echo "MineRia serves net.tcp://127.0.0.1:8701/MineRia and net.tcp://127.0.0.1:8702/AcsysconnectControlService"
    ;;
stop)
    if [ -f "$RUN/mineria.pid" ]; then
        kill "$(cat "$RUN/mineria.pid")" 2> /dev/null || true
        rm -f "$RUN/mineria.pid"
    fi
    ;;
*)
    echo "usage: $0 start|stop" >&2; exit 2 ;;
esac
