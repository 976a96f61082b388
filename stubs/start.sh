#!/usr/bin/env bash
# Starts the configurator under Mono with its stand-ins from stubs/: on the first run the
# installer / management console stand-in prepares the registry (configurator password "admin",
# SQL login "sa" with password "Sql-Pass1" for both databases), and the SQL Server stand-in runs
# on port 1433 (choose the machine's name or type "localhost" as the server) for as long as the
# program does, its data seeded on the first run. Without a display it runs in Xvfb.
# MONO_REGISTRY_PATH and MONO_EVENTLOG_TYPE may point the registry and the event log elsewhere.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build MobileSchedulerConfigurator.slnx -nologo -v q
state="${XDG_STATE_HOME:-$HOME/.local/state}/mobilescheduler"
export MONO_IOMAP=all
export MONO_REGISTRY_PATH="${MONO_REGISTRY_PATH:-$state/registry}"
export MONO_EVENTLOG_TYPE="${MONO_EVENTLOG_TYPE:-local:$state/eventlog}"
mono stubs/Installer/bin/Debug/net48/Installer.exe sa Sql-Pass1 sa Sql-Pass1 admin
mkdir -p "$state"
# Windows sign-in stand-in: gss-ntlmssp signs the user in as WORKGROUP\<user> from this file,
# and the SQL Server stand-in has a Windows login for that user.
export NTLM_USER_FILE="$state/ntlm-users"
echo "WORKGROUP:$(id -un):Win-Pass1" > "$NTLM_USER_FILE"
mono stubs/SqlServer/bin/Debug/net48/SqlServer.exe --data "$state/sql" --login sa:Sql-Pass1 --login erpliteuser:Erp-Pass1 \
    --windows-login "WORKGROUP\\$(id -un)" > "$state/sqlserver.log" 2>&1 &
sql=$!
trap 'kill $sql' EXIT
program=MobileSchedulerConfigurator/bin/Debug/net48/MobileSchedulerConfigurator.exe
if [ -n "${DISPLAY:-}" ]; then
    mono "$program"
else
    xvfb-run -a -s "-screen 0 1280x1024x24" mono "$program"
fi
