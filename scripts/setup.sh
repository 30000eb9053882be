#!/usr/bin/env bash
# Installs the Debian packages that are missing, starts MariaDB if it is not running,
# creates the Timecheck database and its user, and loads db/Timecheck.sql.
set -e
cd "$(dirname "$0")/.."

missing=""
for package in mono-complete mariadb-server nginx-light mono-fastcgi-server4; do
    dpkg -s "$package" >/dev/null 2>&1 || missing="$missing $package"
done
if [ -n "$missing" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing
fi

if ! mysqladmin ping --silent >/dev/null 2>&1; then
    service mariadb start
fi

mysql -e "CREATE DATABASE IF NOT EXISTS Timecheck;
CREATE USER IF NOT EXISTS 'timecheck'@'127.0.0.1' IDENTIFIED BY 'timecheck';
GRANT ALL PRIVILEGES ON *.* TO 'timecheck'@'127.0.0.1';"
mysql Timecheck < db/Timecheck.sql
