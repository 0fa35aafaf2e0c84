#!/bin/bash
# Starts or stops the stand-ins for the outside servers CyvaNex (004/005) calls (README, Stand-ins):
# each a .NET 10 program in stubs/NAME, built into run/cyvanex/NAME and started on 127.0.0.1 with its
# port and the folder where it records what it receives (run/cyvanex) as arguments.
# Usage: scripts/cyvanex.sh start|stop
set -e
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
RUN="$ROOT/run/cyvanex"
# NAME:PORT of each stand-in
STANDINS="SmsGateway:8711 AndroidPush:8712 ApplePush:8713 CodeGeneration:8714"
# The Apple push stand-in's certificates, made anew at every start in run/cyvanex/ios: a CA of this
# run, which Mono trusts for this user while the stand-ins run (its store ~/.config/.mono/new-certs/Trust,
# a file named by the CA's subject hash; stop takes it out again), the gateway's certificate for
# 127.0.0.1 signed by it, and the client certificate the code loads (IOSfileName: client.p12, password
# "", in the PKCS#12 form Mono reads).
ios_certs() {
    local d="$RUN/ios" trust="$HOME/.config/.mono/new-certs/Trust"
    rm -rf "$d"; mkdir -p "$d" "$trust"
    openssl req -x509 -newkey rsa:2048 -nodes -days 2 -keyout "$d/ca.key" -out "$d/ca.crt" -subj "/CN=ApplePush stand-in CA $(date +%s%N)" \
        -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign" 2> /dev/null
    openssl req -newkey rsa:2048 -nodes -keyout "$d/gateway.key" -out "$d/gateway.csr" -subj "/CN=127.0.0.1" 2> /dev/null
    printf "subjectAltName=DNS:127.0.0.1,IP:127.0.0.1\nextendedKeyUsage=serverAuth\n" > "$d/gateway.ext"
    openssl x509 -req -days 2 -in "$d/gateway.csr" -CA "$d/ca.crt" -CAkey "$d/ca.key" -CAcreateserial -extfile "$d/gateway.ext" -out "$d/gateway.crt" 2> /dev/null
    openssl req -x509 -newkey rsa:2048 -nodes -days 2 -keyout "$d/client.key" -out "$d/client.crt" -subj "/CN=CyvaNex push client" 2> /dev/null
    openssl pkcs12 -export -in "$d/client.crt" -inkey "$d/client.key" -out "$d/client.p12" -passout pass: \
        -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1
    local ca="$trust/$(openssl x509 -in "$d/ca.crt" -noout -subject_hash).0"
    cp "$d/ca.crt" "$ca"; echo "$ca" > "$RUN/ios.trusted"
}

case "$1" in
start)
    "$0" stop
    mkdir -p "$RUN"
    ios_certs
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
    if [ -e "$RUN/ios.trusted" ]; then rm -f "$(cat "$RUN/ios.trusted")" "$RUN/ios.trusted"; fi
    ;;
*)
    echo "usage: $0 start|stop" >&2; exit 2 ;;
esac
