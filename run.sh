#!/usr/bin/env bash
# ./run.sh start: builds and starts the site at http://127.0.0.1:8080/ (stays in the foreground).
# ./run.sh test:  the same on a new, empty database, then runs the tests and stops what it started.
set -u
cd "$(dirname "$0")"
ROOT=$PWD
PACKAGES="mono-complete mono-fastcgi-server4 nginx-light"
PIDS=()

install() {
    local missing=()
    for p in $PACKAGES; do
        dpkg -s "$p" >/dev/null 2>&1 || missing+=("$p")
    done
    if [ ${#missing[@]} -gt 0 ]; then
        apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y "${missing[@]}" || exit 1
    fi
}

build() {
    dotnet build src/GalsaRa.csproj -nologo -v q || exit 1
    dotnet build stubs/SqlServer/SqlServer.csproj -nologo -v q -o stubs/SqlServer/bin/out || exit 1
}

wait_for() {
    for _ in $(seq 1 "$2"); do
        curl -s -o /dev/null "$1" && return 0
        sleep 1
    done
    return 1
}

start() {
    mkdir -p data/nginx
    dotnet stubs/SqlServer/bin/out/SqlServer.dll --db "$1" --schema src/App_Data/FinalDistributionDb.sql &
    PIDS+=($!)
    for _ in $(seq 1 60); do (echo >/dev/tcp/127.0.0.1/1433) 2>/dev/null && break; sleep 1; done
    fastcgi-mono-server4 /applications=/:"$ROOT/src" /socket=tcp:127.0.0.1:9000 &
    PIDS+=($!)
    nginx -p "$ROOT/" -c host/nginx.conf -e stderr &
    PIDS+=($!)
}

stop() {
    [ ${#PIDS[@]} -gt 0 ] && kill "${PIDS[@]}" 2>/dev/null
    wait 2>/dev/null
}

case "${1:-}" in
    start)
        install; build
        trap stop EXIT INT TERM
        start "$ROOT/data/FinalDistributionDb.db"
        echo "The site is at http://127.0.0.1:8080/"
        wait
        ;;
    test)
        install; build
        trap stop EXIT INT TERM
        rm -f data/test.db
        start "$ROOT/data/test.db"
        # Mono compiles each view at its first request: allow it time.
        wait_for http://127.0.0.1:8080/Home/Check 300 || { echo "the site did not answer"; exit 1; }
        dotnet test tests/GalsaRa.Tests.csproj 2>&1 | tee data/test.log
        rc=${PIPESTATUS[0]}
        # The plain closing line: "N passed, N failed".
        grep -oE 'Failed: +[0-9]+, Passed: +[0-9]+' data/test.log | tail -1 | awk '{ gsub(",", ""); print $4 " passed, " $2 " failed" }'
        exit $rc
        ;;
    *)
        echo "usage: ./run.sh start|test"
        exit 2
        ;;
esac
