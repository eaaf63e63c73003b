#!/usr/bin/env bash
# Starts the add-in in the Inventor stand-in with the example documents (or the ones given).
# Under a desktop it opens real windows; without one, run it as: xvfb-run -a ./start.sh
set -euo pipefail
cd "$(dirname "$0")"
dotnet build BrareTro.slnx -nologo -v q
host=stubs/InventorHost/bin/Debug/net48/InventorHost.exe
if [ "$#" -eq 0 ]; then
    set -- stubs/InventorHost/Examples/*.*
fi
exec mono "$host" src/bin/Debug/net48/BrareTro.dll "$@"
