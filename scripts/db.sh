#!/usr/bin/env bash
# Prepares PostgreSQL on this machine for FrameSDK: installs it (and unixODBC with the PostgreSQL
# ODBC driver) from Debian's packages when missing, starts it, and creates the database
# ${FRAMESDK_DB:-framesdk}, owned by role framesdk, loaded with src/Sql/postgresql.sql.
# An existing database is dropped and made again.
set -euo pipefail
cd "$(dirname "$0")/.."
db="${FRAMESDK_DB:-framesdk}"

if ! command -v pg_ctlcluster >/dev/null || ! command -v odbcinst >/dev/null \
    || ! odbcinst -q -d -n "PostgreSQL Unicode" >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql unixodbc odbc-postgresql >/dev/null
fi

version=$(ls /usr/lib/postgresql | sort -n | tail -1)
if ! pg_lsclusters -h | grep -q "^$version main"; then
    pg_createcluster "$version" main >/dev/null
fi
pg_ctlcluster "$version" main start 2>/dev/null || true
for _ in $(seq 30); do
    pg_isready -q -h localhost && break
    sleep 1
done

psql_admin() { runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 "$@"; }
psql_admin -c "do \$\$ begin
    if not exists (select 1 from pg_roles where rolname = 'framesdk') then
        create role framesdk login password 'framesdk';
    end if; end \$\$;"
psql_admin -c "drop database if exists $db with (force)"
psql_admin -c "create database $db owner framesdk"
PGPASSWORD=framesdk psql -q -v ON_ERROR_STOP=1 -h localhost -U framesdk -d "$db" -f src/Sql/postgresql.sql
echo "database $db ready: Host=localhost;Database=$db;Username=framesdk;Password=framesdk"
