#!/usr/bin/env bash
# Starts what Starter talks to on this machine; safe to run again:
# the SQL Server stand-in (stubs/SqlServer) on 127.0.0.1:1433 with the StarterPdv schema, and PostgreSQL
# with the role and database of Uniplus ("unico").
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p out

port_open() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

if ! port_open 1433; then
  dotnet build stubs/SqlServer -nologo -v q -clp:ErrorsOnly -o out/stub-sqlserver
  nohup dotnet out/stub-sqlserver/SqlServerStub.dll out/sqldata --init StarterPdv=003_StarterLibrary/Database/StarterPdv.sql > out/sqlserver.log 2>&1 &
  for _ in $(seq 60); do port_open 1433 && break; sleep 0.5; done
fi

pg=$(ls /etc/postgresql | sort -n | tail -1)
pg_ctlcluster "$pg" main start 2>/dev/null || true
psql_admin() { su postgres -c "psql -qtAc \"$1\""; }
[[ $(psql_admin "SELECT 1 FROM pg_roles WHERE rolname='starter'") == 1 ]] || psql_admin "CREATE ROLE starter LOGIN SUPERUSER PASSWORD 'starter'"
[[ $(psql_admin "SELECT 1 FROM pg_database WHERE datname='unico'") == 1 ]] || su postgres -c "createdb -O starter unico"
echo "services: SQL Server stand-in on 127.0.0.1:1433, PostgreSQL $pg on 127.0.0.1:5432"

if ! port_open 2525; then
  mkdir -p out/maildir/cur out/maildir/new out/maildir/tmp
  nohup /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox "$PWD/out/maildir" > out/smtp.log 2>&1 &
  for _ in $(seq 20); do port_open 2525 && break; sleep 0.5; done
fi

lpstat -r 2>/dev/null | grep -q "is running" || { cupsd; sleep 2; }
lpstat -p PDF >/dev/null 2>&1 || lpadmin -p PDF -v cups-pdf:/ -E -m lsb/usr/cups-pdf/CUPS-PDF_opt.ppd 2>/dev/null
mkdir -p out/Export
echo "services: SMTP on 127.0.0.1:2525 (maildir out/maildir), printer PDF (files in ~/PDF)"
