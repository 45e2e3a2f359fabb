# Sourced by stubs/start.sh and tests/run.sh: builds the program and the stand-in client, starts the
# stand-in site (site.py) on 127.0.0.1:$PORT, stopped on exit, and points the program at it (TELNOTRO_DOM).
set -e
cd "$(dirname "${BASH_SOURCE[0]}")/.."
dotnet build -nologo -v q src >&2
dotnet build -nologo -v q stubs/client >&2
EXE=$PWD/src/bin/Debug/net48/TELNOTRO.exe
W=$(mktemp -d) PORT=${PORT:-8443}
export TELNOTRO_DOM=localhost:$PORT
python3 stubs/site.py "$PORT" stubs/client/bin/Debug/net48/CarbonPlayerBeta.exe "$W" & SITE_PID=$!
trap 'kill $SITE_PID; rm -rf "$W"' EXIT
until (: </dev/tcp/127.0.0.1/"$PORT") 2>/dev/null; do kill -0 $SITE_PID; sleep 0.2; done
# trust the site's certificate in Mono's store under HOME $1
trust() { HOME=$1 cert-sync --user "$W/cert.pem" >/dev/null; }
set +e
