#!/usr/bin/env bash
# Prepares the local database, as root with MariaDB running: database checkoutps and the user
# that connStringMySQL in src/App.config names, its tables, and the ODBC system DSN "checkoutps".
set -euo pipefail
cd "$(dirname "$0")"
mariadb <<'SQL'
CREATE DATABASE IF NOT EXISTS checkoutps;
CREATE USER IF NOT EXISTS 'checkout'@'localhost' IDENTIFIED BY 'checkout';
GRANT ALL ON checkoutps.* TO 'checkout'@'localhost';
SQL
mariadb checkoutps < schema.sql
odbcinst -i -s -l -r <<'INI'
[checkoutps]
Driver=MariaDB Unicode
Server=localhost
Database=checkoutps
User=checkout
Password=checkout
INI
