#!/usr/bin/env bash
# Builds everything and runs the tests; the last line is "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build AdminStudio.slnx -nologo -v q || exit 1
rm -rf tests/results
dotnet test tests/AdminStudio.Tests/AdminStudio.Tests.csproj --no-build -nologo --logger "trx;LogFileName=results.trx" --results-directory tests/results
status=$?
counters=$(grep -o '<Counters [^>]*' tests/results/results.trx 2>/dev/null || true)
passed=$(echo "$counters" | grep -o 'passed="[0-9]*"' | grep -o '[0-9]*' || echo 0)
failed=$(echo "$counters" | grep -o ' failed="[0-9]*"' | grep -o '[0-9]*' || echo 0)
echo "${passed:-0} passed, ${failed:-0} failed"
[ "$status" -eq 0 ] && [ "${passed:-0}" -gt 0 ]
