#!/usr/bin/env bash
# Builds everything, then runs the tests under Mono inside Xvfb with their own registry, event log
# and Windows sign-in file (gss-ntlmssp) in a temporary folder; ends with the line "N passed, N failed".
set -euo pipefail
cd "$(dirname "$0")/../.."
dotnet build MobileSchedulerConfigurator.slnx -nologo -v q
work=$(mktemp -d)
export MONO_IOMAP=all MONO_REGISTRY_PATH="$work/registry" MONO_EVENTLOG_TYPE="local:$work/eventlog"
export NTLM_USER_FILE="$work/ntlm-users"
echo "WORKGROUP:$(id -un):Win-Pass1" > "$NTLM_USER_FILE"
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
runner="$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
status=0
timeout 1800 xvfb-run -a mono "$runner" tests/MobileSchedulerConfigurator.Tests/bin/Debug/net48/MobileSchedulerConfigurator.Tests.dll \
    -noshadow -noappdomain -parallel none -xml "$work/results.xml" || status=$?
python3 - "$work/results.xml" <<'PY'
import sys, xml.etree.ElementTree as ET
tests = ET.parse(sys.argv[1]).getroot().iter("test")
results = [t.get("result") for t in tests]
print(f"{results.count('Pass')} passed, {results.count('Fail')} failed, {results.count('Skip')} skipped")
PY
exit $status
