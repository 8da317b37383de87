#!/usr/bin/env bash
# Stand-in for the Access database engine: MariaDB, reached through unixODBC under the Access
# driver name that frmMain's connection string asks for. Sets up and starts the server, the
# database docupagepro with its tables (src/DocuPagePro.sql) and the program's data folder.
# Idempotent: a running server is reused, tables are created if missing and their rows kept.
# Run as root.
set -eu
here=$(cd "$(dirname "$0")/.." && pwd)
user=${SUDO_USER:-$(id -un)}
home=$(getent passwd "$user" | cut -d: -f6)

odbcinst -q -d -n "Microsoft Access Driver (*.mdb)" >/dev/null 2>&1 || {
	printf '[Microsoft Access Driver (*.mdb)]\nDescription=MariaDB standing in for the Access engine\nDriver=libmaodbc.so\n' > /tmp/access-driver.ini
	odbcinst -i -d -f /tmp/access-driver.ini >/dev/null
}

if ! mariadb-admin ping >/dev/null 2>&1; then
	mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
	mariadbd --user=mysql --bind-address=127.0.0.1 --port=3306 --skip-name-resolve \
		--lower-case-table-names=1 --sql-mode=MSSQL,NO_BACKSLASH_ESCAPES \
		--init-connect='USE docupagepro' >/tmp/mariadbd.log 2>&1 &
	for i in $(seq 60); do mariadb-admin ping >/dev/null 2>&1 && break; sleep 0.5; done
fi

mariadb -e "CREATE DATABASE IF NOT EXISTS docupagepro;
	CREATE USER IF NOT EXISTS '$user'@'127.0.0.1';
	GRANT ALL ON docupagepro.* TO '$user'@'127.0.0.1';"
mariadb docupagepro < "$here/src/DocuPagePro.sql"

# frmMain only checks that the database file exists; the tables live in MariaDB.
data="${XDG_CONFIG_HOME:-$home/.config}/RalraVio/DocuPagePro"
mkdir -p "$data"
touch "$data/DocuPagePro.mdb"
chown -R "$user" "${XDG_CONFIG_HOME:-$home/.config}/RalraVio"
