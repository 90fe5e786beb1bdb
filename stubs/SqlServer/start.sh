#!/usr/bin/env bash
# Stand-in for SQL Server: MariaDB serves the store and the databases to document. Installs
# MariaDB when missing, starts it when it is not running, creates the login and the store that
# PowerDoc's App.config names, the store from the SQL provider's Schema.sql. A second run does no harm.
set -e
root=$(cd "$(dirname "$0")/../.." && pwd)
if ! command -v mariadbd >/dev/null; then
	apt-get update -qq
	DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
fi
if ! mariadb-admin ping >/dev/null 2>&1; then
	mkdir -p /run/mysqld
	chown mysql:mysql /run/mysqld
	mariadbd-safe >/dev/null 2>&1 &
	for i in $(seq 60); do mariadb-admin ping >/dev/null 2>&1 && break; sleep 1; done
fi
cs=$(grep -o 'connectionString="[^"]*Initial Catalog[^"]*"' "$root/DbDoc.PowerDoc/App.config")
key() { echo "$cs" | sed -n "s/.*[\";]$1=\([^;\"]*\).*/\1/p"; }
store=$(key "Initial Catalog"); user=$(key "User ID"); password=$(key "Password")
# The login owns the store and every database whose name starts with doc_, the ones to document.
mariadb <<SQL
CREATE USER IF NOT EXISTS '$user'@'%' IDENTIFIED BY '$password';
GRANT ALL ON \`$store\`.* TO '$user'@'%';
GRANT ALL ON \`doc\\_%\`.* TO '$user'@'%';
SQL
if [ -z "$(mariadb -N -e "SHOW DATABASES LIKE '$store'")" ]; then
	mariadb -e "CREATE DATABASE \`$store\`"
	mariadb --init-command="SET sql_mode = 'MSSQL'" "$store" < "$root/DbDoc.Provider.Persistence.Sql/Schema.sql"
fi
echo "SQL Server stand-in: MariaDB is up, store $store, login $user"
