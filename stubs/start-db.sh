#!/usr/bin/env bash
# Stand-in for the plant's Oracle server: starts Debian's PostgreSQL 15 cluster with orafce on
# 127.0.0.1 and loads db/schema.sql afresh, so every run starts from the same clean database.
# The database name may be given as the first argument (default: backend).
set -euo pipefail
cd "$(dirname "$0")/.."
db="${1:-backend}"
if ! pg_lsclusters -h | grep -q '^15 *main .* online'; then
    pg_ctlcluster 15 main start
fi
psql_pg() { su postgres -c "psql -v ON_ERROR_STOP=1 -q $*"; }
psql_pg "-tAc \"SELECT 1 FROM pg_roles WHERE rolname='backend'\"" | grep -q 1 \
    || psql_pg "-c \"CREATE ROLE backend LOGIN PASSWORD 'backend'\""
psql_pg "-c \"DROP DATABASE IF EXISTS $db WITH (FORCE)\""
psql_pg "-c \"CREATE DATABASE $db OWNER backend\""
psql_pg "-d $db -c \"CREATE EXTENSION orafce\""
for f in stubs/oracle-compat.sql db/schema.sql; do
    PGPASSWORD=backend psql -v ON_ERROR_STOP=1 -q -h 127.0.0.1 -U backend -d "$db" -f "$f"
done
