#!/bin/bash
# Builds the site, starts the SQL Server and PayPal stand-ins of stubs/, fastcgi-mono-server4 and
# nginx, and serves http://127.0.0.1:8080/rsshandler.ashx until Ctrl-C, then stops all that it
# started. With --test (./test.sh) it runs the tests instead of waiting, and exits with their result.
set -e
cd "$(dirname "$0")"
mkdir -p .run
if [ "$1" = --test ]; then
    dotnet build tests/Tests -nologo -v q
else
    dotnet build src/JSONPHandler -nologo -v q
fi
mcs -out:.run/SqlServer.exe -r:Mono.Data.Sqlite.dll -r:System.Data.dll stubs/SqlServer.cs

pids=()
trap 'kill "${pids[@]}" 2>/dev/null; wait' EXIT
trap exit INT TERM
mono .run/SqlServer.exe db > .run/sqlserver.log 2>&1 & pids+=($!)
fastcgi-mono-server4 /applications=/:"$PWD/src/JSONPHandler" /socket=tcp:127.0.0.1:9000 > .run/fastcgi.log 2>&1 & pids+=($!)
nginx -p "$PWD/" -c nginx.conf -e .run/error.log -g 'daemon off;' & pids+=($!)
for port in 1433 9000 8080 8081; do
    for try in $(seq 100); do
        (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null && break
        [ $try = 100 ] && { echo "nothing listens on port $port; see .run/" >&2; exit 1; }
        sleep 0.2
    done
done
# The first request compiles rsshandler.ashx.
curl -s -o /dev/null --max-time 120 http://127.0.0.1:8080/rsshandler.ashx

if [ "$1" = --test ]; then
    mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" \
        tests/Tests/bin/Debug/net48/Tests.dll | tee .run/tests.log
    status=${PIPESTATUS[0]}
    sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' .run/tests.log |
        awk '{ print "Tests: " $1 - $2 - $3 - $4 " passed, " $2 + $3 " failed, " $4 " skipped" }'
    exit $status
fi
echo "Serving http://127.0.0.1:8080/rsshandler.ashx; Ctrl-C stops it."
wait
