#!/usr/bin/env bash
# REGISTERPRD をこのマシンで動かす準備 (何度実行してもよい)。
# Mono と ODBC を入れ、SQL Server の代わりに PostgreSQL を起動し、
# DSN とレジストリ値 (Mono のマシンレジストリ) を置く。root で実行する。
set -euo pipefail
cd "$(dirname "$0")"

packages="mono-runtime libmono-system-data4.0-cil unixodbc odbc-postgresql postgresql"
if ! dpkg -s $packages > /dev/null 2>&1; then
    apt-get update -qq
    apt-get install -y -qq $packages > /dev/null
fi

# PostgreSQL (SQL Server の代用) を起動し、ロールとデータベースを一度だけ作る
service postgresql start > /dev/null
psql="runuser -u postgres -- psql -q -v ON_ERROR_STOP=1"
if [ -z "$($psql -tAc "SELECT 1 FROM pg_roles WHERE rolname = 'farvision'")" ]; then
    $psql -c "CREATE ROLE farvision LOGIN PASSWORD 'farvision'"
fi
if [ -z "$($psql -tAc "SELECT 1 FROM pg_database WHERE datname = 'farvision2'")" ]; then
    $psql -c "CREATE DATABASE farvision2 OWNER farvision"
fi
PGPASSWORD=farvision PGOPTIONS=--client-min-messages=warning psql -q -v ON_ERROR_STOP=1 -h localhost -U farvision -d farvision2 -f sys_procedures.sql

# システム DSN FarVision2 とレジストリ値
odbcinst -i -s -l -f odbc.ini
cp -r registry/LocalMachine /etc/mono/registry/
