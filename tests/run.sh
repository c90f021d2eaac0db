#!/usr/bin/env bash
# The README's test command: starts the stand-ins, builds the catalog on them, runs every test.
set -euo pipefail
cd "$(dirname "$0")/.."
export PATH="$PATH:$HOME/.dotnet/tools"
dotnet tool list --global | grep -q "^dotnet-ef " || dotnet tool install --global dotnet-ef --version 8.0.34
dotnet build BackEnd.slnx -v q -nologo
bash stubs/start.sh
trap 'bash stubs/stop.sh' EXIT
source stubs/env.sh
(cd 002_BrimeRix/src/BrimeRix && dotnet ef database update --no-build)
dotnet test BackEnd.slnx --no-build -nologo "$@"
