#!/usr/bin/env bash
# Builds everything (add-in, stand-ins, tests) and runs the tests under Mono in Xvfb,
# with a fresh settings folder so that no run reads another's settings.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build BrareTro.slnx -nologo -v q
scratch="$(mktemp -d)"
trap 'rm -rf "$scratch"' EXIT
runner="$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
status=0
HOME="$scratch" XDG_CONFIG_HOME="$scratch/config" \
    xvfb-run -a mono "$runner" tests/BrareTro.Tests/bin/Debug/net48/BrareTro.Tests.dll -noshadow \
    -appdomains denied -xml "$scratch/results.xml" "$@" || status=$?
# The plain closing line: N passed, N failed.
python3 - "$scratch/results.xml" <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find("assembly")
print("%s passed, %s failed, %s skipped" % (a.get("passed"), int(a.get("failed")) + int(a.get("errors")), a.get("skipped")))
PY
exit $status
