#!/bin/bash
# Installs and starts MariaDB (standing in for SQL Server), then creates the database, its user
# and, when the tables are missing, the schema. Runs as root.
set -e
cd "$(dirname "$0")"
if ! command -v mariadbd >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi
if ! mariadb-admin ping --silent >/dev/null 2>&1; then
    # mariadbd itself, not mysqld_safe: that one won't start while a stale pid file left by an
    # ended run names a live process, and it sends the server's messages to a syslog that isn't there.
    mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld && rm -f /run/mysqld/mysqld.pid
    setsid mariadbd --user=mysql >/var/lib/mysql/setup.log 2>&1 < /dev/null &
    for i in $(seq 60); do mariadb-admin ping --silent >/dev/null 2>&1 && break; sleep 1; done
    mariadb-admin ping --silent >/dev/null 2>&1 || { cat /var/lib/mysql/setup.log >&2; exit 1; }
fi
mariadb -e "CREATE DATABASE IF NOT EXISTS Cyvitec2;
    CREATE USER IF NOT EXISTS 'cyvitec'@'localhost' IDENTIFIED BY 'cyvitec';
    GRANT ALL ON Cyvitec2.* TO 'cyvitec'@'localhost';"
if ! mariadb Cyvitec2 -e "SELECT 1 FROM User LIMIT 1" >/dev/null 2>&1; then
    mariadb Cyvitec2 < schema.sql
fi
