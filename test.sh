#!/usr/bin/env bash
# Builds every project and runs all tests under Mono; ends with the line "N passed, N failed".
set -u
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build Momentum.sln -nologo -v q || exit 1
results=$(mktemp -d)
xvfb-run -a dotnet test Momentum.sln --no-build -nologo --logger "trx;LogFileName=results.trx" --results-directory "$results"
rc=$?
trx=$(find "$results" -name '*.trx' | head -1)
if [ -z "$trx" ]; then echo "0 passed, 1 failed"; exit 1; fi
passed=$(grep -o 'passed="[0-9]*"' "$trx" | head -1 | tr -dc 0-9)
failed=$(grep -o 'failed="[0-9]*"' "$trx" | head -1 | tr -dc 0-9)
echo "${passed:-0} passed, ${failed:-0} failed"
[ "$rc" -eq 0 ] && [ "${failed:-0}" -eq 0 ] && [ "${passed:-0}" -gt 0 ]
