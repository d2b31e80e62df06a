#!/usr/bin/env bash
# Stand-in for the central SQL Server: starts Debian's PostgreSQL cluster and, when they are absent,
# creates the role and database that an App.config's "SQLServer" connection string names (by
# default the terminal's) and loads schema.sql into them. Installing PostgreSQL is .ci/run's job.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
config=${1:-$here/../../TEntradaSalida/App.config}
cs=$(grep -o 'name="SQLServer"[^>]*' "$config")
get() { grep -o "$1=[^;\"]*" <<<"$cs" | cut -d= -f2; }
host=$(get Host) db=$(get Database) user=$(get Username) pass=$(get Password)

read -r version cluster status < <(pg_lsclusters -h | awk '{print $1, $2, $4; exit}')
[ "$status" = online ] || pg_ctlcluster "$version" "$cluster" start

sql() { runuser -u postgres -- psql -qtA -c "$1"; }
[ -n "$(sql "SELECT 1 FROM pg_roles WHERE rolname = '$user'")" ] ||
  sql "CREATE ROLE \"$user\" LOGIN PASSWORD '$pass'"
if [ -z "$(sql "SELECT 1 FROM pg_database WHERE datname = '$db'")" ]; then
  sql "CREATE DATABASE \"$db\" OWNER \"$user\""
  PGPASSWORD=$pass psql -q -h "$host" -U "$user" -d "$db" -v ON_ERROR_STOP=1 -f "$here/schema.sql"
fi
