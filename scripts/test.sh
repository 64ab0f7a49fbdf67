#!/usr/bin/env bash
# Builds FrameSDK and runs its tests against a fresh database framesdk_test on this machine's
# PostgreSQL, which scripts/db.sh installs, starts and loads with src/Sql/postgresql.sql.
set -euo pipefail
cd "$(dirname "$0")/.."
FRAMESDK_DB=framesdk_test bash scripts/db.sh
export FRAMESDK_TEST_DB="Host=localhost;Database=framesdk_test;Username=framesdk;Password=framesdk"
export FRAMESDK_TEST_ODBC="Driver={PostgreSQL Unicode};Server=localhost;Port=5432;Database=framesdk_test;Uid=framesdk;Pwd=framesdk;"
log=$(mktemp)
status=0
dotnet test FrameSDK.sln 2>&1 | tee "$log" || status=$?
# dotnet test closes with "Passed!  - Failed: 0, Passed: 57, ..."; say it in the plain form too.
sed -n 's/.*Failed: *\([0-9]*\), Passed: *\([0-9]*\),.*/\2 passed, \1 failed/p' "$log" | tail -1
rm -f "$log"
exit $status
