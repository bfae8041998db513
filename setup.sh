#!/usr/bin/env bash
# Installs what TorlaBex needs on Debian (run as root), starts PostgreSQL and makes the role and
# the two databases that the app configs name: torlabex for the service, torlabex_test for the tests.
set -eu
need=""
for p in mono-devel mono-4.0-service postgresql python3-aiosmtpd; do
  dpkg -s "$p" >/dev/null 2>&1 || need="$need $p"
done
if [ -n "$need" ]; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q $need
fi
pg_ctlcluster 15 main status >/dev/null 2>&1 || pg_ctlcluster 15 main start
psql_su() { su postgres -c "psql -qtAc \"$1\""; }
[ "$(psql_su "SELECT 1 FROM pg_roles WHERE rolname='torlabex'")" = 1 ] ||
  psql_su "CREATE ROLE torlabex LOGIN CREATEDB PASSWORD 'torlabex'"
for db in torlabex torlabex_test; do
  [ "$(psql_su "SELECT 1 FROM pg_database WHERE datname='$db'")" = 1 ] || su postgres -c "createdb -O torlabex $db"
done
echo "setup: Mono, PostgreSQL (role torlabex, databases torlabex and torlabex_test) ready"
