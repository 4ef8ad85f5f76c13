#!/usr/bin/env bash
# Starts the services the tests need (PostgreSQL, RabbitMQ), builds the solution and runs every test.
set -euo pipefail
cd "$(dirname "$0")"

root() { if [ "$(id -u)" = 0 ]; then "$@"; else sudo "$@"; fi; }
as_postgres() { if [ "$(id -u)" = 0 ]; then su postgres -c "$1"; else sudo -u postgres sh -c "$1"; fi; }

# PostgreSQL: role backend/backend owning database backend_test.
pg_isready -q -h 127.0.0.1 || root service postgresql start
for i in $(seq 30); do pg_isready -q -h 127.0.0.1 && break; sleep 1; done
as_postgres "psql -tAc \"SELECT 1 FROM pg_roles WHERE rolname='backend'\"" | grep -q 1 \
  || as_postgres "psql -qc \"CREATE ROLE backend LOGIN PASSWORD 'backend'\""
as_postgres "psql -tAc \"SELECT 1 FROM pg_database WHERE datname='backend_test'\"" | grep -q 1 \
  || as_postgres "createdb -O backend backend_test"

# psqlODBC's driver for the '?' parameter prefix (the package normally registers it).
odbcinst -q -d -n "PostgreSQL Unicode" >/dev/null 2>&1 || root odbcinst -i -d -f /usr/share/psqlodbc/odbcinst.ini.template

# RabbitMQ behind Mono's System.Messaging.
root service rabbitmq-server start >/dev/null
rabbitmqctl -q await_startup
export MONO_MESSAGING_PROVIDER=Mono.Messaging.RabbitMQ.RabbitMQMessagingProvider,Mono.Messaging.RabbitMQ

dotnet test Backend.sln "$@"
