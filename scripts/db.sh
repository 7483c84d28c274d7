#!/usr/bin/env bash
# Makes sure the machine's PostgreSQL server (Debian package, cluster 15/main) is installed,
# running, and accepts the connection in src/Api/appsettings.json (postgres/postgres on localhost).
set -euo pipefail
if ! command -v pg_ctlcluster >/dev/null || [ ! -d /usr/lib/postgresql/15 ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql-15 >/dev/null
fi
[ -d /etc/postgresql/15/main ] || pg_createcluster 15 main >/dev/null
# Ask the socket itself, as psql below does: a pid file left by a machine snapshot says nothing.
# With no answer at all (2), start it, and again while it stays silent.
for _ in $(seq 1 30); do
    ready=0; pg_isready -q || ready=$?
    [ "$ready" = 0 ] && break
    [ "$ready" = 2 ] && { pg_ctlcluster 15 main start || true; }
    sleep 1
done
[ "$ready" = 0 ] || { tail -n 20 /var/log/postgresql/postgresql-15-main.log; exit 1; }
su postgres -c "psql -q -c \"ALTER USER postgres PASSWORD 'postgres';\"" >/dev/null
