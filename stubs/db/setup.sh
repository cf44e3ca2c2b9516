#!/usr/bin/env bash
# Stand-in for the company database server: starts MariaDB when it is not running, creates the login
# and the company database that the connection strings name, and loads schema.sql there.
# Usage: bash stubs/db/setup.sh [company database name]   (idempotent)
set -euo pipefail
db="${1:-SBODemo_US_64}"
here="$(cd "$(dirname "$0")" && pwd)"
if ! mariadb-admin ping >/dev/null 2>&1; then
    service mariadb start >/dev/null 2>&1 || (mysqld_safe >/dev/null 2>&1 &)
    for _ in $(seq 60); do mariadb-admin ping >/dev/null 2>&1 && break; sleep 1; done
fi
mariadb <<SQL
CREATE USER IF NOT EXISTS 'sa'@'localhost' IDENTIFIED BY '<db-password>';
CREATE USER IF NOT EXISTS 'sa'@'%' IDENTIFIED BY '<db-password>';
GRANT ALL PRIVILEGES ON *.* TO 'sa'@'localhost' WITH GRANT OPTION;
GRANT ALL PRIVILEGES ON *.* TO 'sa'@'%' WITH GRANT OPTION;
CREATE DATABASE IF NOT EXISTS \`$db\`;
SQL
mariadb "$db" < "$here/schema.sql"
echo "database $db ready"
