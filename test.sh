#!/usr/bin/env bash
# Builds every project and runs all tests under Mono; ends with the line "N passed, N failed".
set -u
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build Momentum.sln -nologo -v q || exit 1
# A MariaDB server of the tests' own on 127.0.0.1:3307, with the worklist schema of 002; table names
# compared without case (as on Windows, which 006's queries assume) and utf8mb4, as Debian's own server.
db=$(mktemp -d)
trap '[ -f "$db/pid" ] && kill "$(cat "$db/pid")"; sleep 1; rm -rf "$db"' EXIT
mariadb-install-db --no-defaults --datadir="$db/data" --auth-root-authentication-method=normal > "$db/install.log" 2>&1 || { cat "$db/install.log"; exit 1; }
mariadbd --no-defaults --datadir="$db/data" --socket="$db/sock" --pid-file="$db/pid" --port=3307 --bind-address=127.0.0.1 \
	--log-error="$db/error.log" --lower-case-table-names=1 --character-set-server=utf8mb4 --collation-server=utf8mb4_general_ci \
	$([ "$(id -u)" = 0 ] && echo --user=root) &
for i in $(seq 60); do mariadb --no-defaults -S "$db/sock" -u root -e "SELECT 1" > /dev/null 2>&1 && break; sleep 1; done
mariadb --no-defaults -S "$db/sock" -u root < 002_DICOMWorklistManager/worklist.sql || exit 1
mariadb --no-defaults -S "$db/sock" -u root -e "CREATE USER worklist@'127.0.0.1' IDENTIFIED BY 'worklist'; GRANT ALL ON worklist.* TO worklist@'127.0.0.1';" || exit 1
# 006's database tests create and drop their own database (momentum_test) as this account.
mariadb --no-defaults -S "$db/sock" -u root -e "CREATE USER momentum@'127.0.0.1' IDENTIFIED BY 'momentum'; GRANT ALL ON *.* TO momentum@'127.0.0.1';" || exit 1
results=$(mktemp -d)
timeout 1800 xvfb-run -a dotnet test Momentum.sln --no-build -nologo --logger "trx;LogFileName=results.trx" --results-directory "$results"
rc=$?
trx=$(find "$results" -name '*.trx' | head -1)
if [ -z "$trx" ]; then echo "0 passed, 1 failed"; exit 1; fi
passed=$(grep -o 'passed="[0-9]*"' "$trx" | head -1 | tr -dc 0-9)
failed=$(grep -o 'failed="[0-9]*"' "$trx" | head -1 | tr -dc 0-9)
echo "${passed:-0} passed, ${failed:-0} failed"
[ "$rc" -eq 0 ] && [ "${failed:-0}" -eq 0 ] && [ "${passed:-0}" -gt 0 ]
