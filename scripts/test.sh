#!/bin/bash
# The README's test command: builds everything, starts the servers the tests call, runs the tests
# and stops the servers again.
set -e
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
cd "$ROOT"
export MONO_IOMAP=all
dotnet build BackEnd.sln
trap '"$ROOT/scripts/cyvanex.sh" stop; "$ROOT/scripts/mineria.sh" stop; "$ROOT/scripts/garvarix.sh" stop; "$ROOT/scripts/db.sh" stop' EXIT
scripts/db.sh start
scripts/garvarix.sh start
scripts/mineria.sh start
scripts/cyvanex.sh start
# under Xvfb: Dormenia.Common's tray notice is WinForms
xvfb-run -a dotnet test BackEnd.sln --no-build
