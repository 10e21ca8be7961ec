#!/usr/bin/env bash
# Prepara la base local con MariaDB ya en marcha (como root): la base checkoutps y su usuario,
# que nombra connStringMySQL en src/App.config, sus tablas y el DSN de ODBC "checkoutps".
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
