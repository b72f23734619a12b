#!/usr/bin/env bash
# Builds the solution and runs the tests under Mono against the report-service stand-in's
# PostgreSQL database, installing Mono and PostgreSQL where the machine lacks them.
set -euo pipefail
cd "$(dirname "$0")/.."

missing=()
command -v mono >/dev/null || missing+=(mono-complete)
command -v pg_ctlcluster >/dev/null || missing+=(postgresql)
if [ ${#missing[@]} -gt 0 ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${missing[@]}" >/dev/null
fi

read -r version cluster port _ < <(pg_lsclusters -h | head -n 1)
# A server killed along with an earlier session leaves postmaster.pid and the socket's lock file naming a
# process that is gone or a zombie: status then says "running" while connections are refused, and
# start refuses the socket. Stop it then (which drops a stale postmaster.pid) and drop the lock.
if ! pg_isready -q -p "$port"; then
    pg_ctlcluster "$version" "$cluster" stop -m fast || true
    rm -f "/var/run/postgresql/.s.PGSQL.$port.lock"
    pg_ctlcluster "$version" "$cluster" start
fi
runuser -u postgres -- psql -q -p "$port" -v ON_ERROR_STOP=1 <<'SQL'
SELECT 'CREATE ROLE intex LOGIN PASSWORD ''intex''' WHERE NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'intex')\gexec
SELECT 'CREATE DATABASE intex OWNER intex ENCODING ''UTF8'' TEMPLATE template0' WHERE NOT EXISTS (SELECT FROM pg_database WHERE datname = 'intex')\gexec
SQL
export INTEX_PG="Host=localhost;Port=$port;Database=intex;Username=intex;Password=intex"
PGOPTIONS="-c client_min_messages=warning" PGPASSWORD=intex psql -q -h localhost -p "$port" -U intex -d intex -v ON_ERROR_STOP=1 -f stubs/intex.sql

dotnet build WPFExcelReport.sln
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" \
    tests/bin/Debug/net48/WPFExcelReport.Tests.dll
