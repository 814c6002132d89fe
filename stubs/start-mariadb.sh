#!/usr/bin/env bash
# Stand-in for the MySQL server: installs Debian's MariaDB where it is missing, starts it on this
# machine and makes the user that the settings name (INVENTORY_DB_USER / INVENTORY_DB_PASSWORD,
# default inventory / inventory). Used by .ci/run and the README's commands.
set -euo pipefail
user="${INVENTORY_DB_USER:-inventory}"
password="${INVENTORY_DB_PASSWORD:-inventory}"

if ! command -v mariadbd >/dev/null 2>&1 && [ ! -x /usr/sbin/mariadbd ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi

if ! mariadb-admin ping >/dev/null 2>&1; then
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  (mysqld_safe --bind-address=127.0.0.1 >/dev/null 2>&1 &)
  for _ in $(seq 1 60); do
    mariadb-admin ping >/dev/null 2>&1 && break
    sleep 1
  done
fi
mariadb-admin ping >/dev/null

mariadb -uroot <<SQL
CREATE USER IF NOT EXISTS '${user}'@'localhost' IDENTIFIED BY '${password}';
CREATE USER IF NOT EXISTS '${user}'@'127.0.0.1' IDENTIFIED BY '${password}';
GRANT ALL PRIVILEGES ON *.* TO '${user}'@'localhost';
GRANT ALL PRIVILEGES ON *.* TO '${user}'@'127.0.0.1';
FLUSH PRIVILEGES;
SQL
echo "MariaDB is running for user '${user}'."
