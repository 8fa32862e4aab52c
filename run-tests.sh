#!/usr/bin/env bash
# Builds everything, starts the SQL Server and SendGrid stand-ins, runs the tests, stops the stand-ins.
set -euo pipefail
cd "$(dirname "$0")"

if ! command -v mono >/dev/null; then
    apt-get update && apt-get install -y mono-devel
fi

dotnet build

setting() { sed -n "s/.*key=\"$1\" value=\"\([^\"]*\)\".*/\1/p" src/App.config; }
sql_port=$(sed -n 's/.*Data Source=localhost,\([0-9]*\).*/\1/p' src/App.config)
sendgrid_url=$(setting SendGridHost)
export SENDGRID_OUTBOX=$(mktemp -d) Logging__LogLevel__Default=Warning

dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServerStub.dll "$sql_port" src/Pelsatix.sql &
sql_pid=$!
dotnet stubs/SendGrid/bin/Debug/net10.0/SendGridStub.dll "$sendgrid_url" "$(setting SendGridApiKey)" "$SENDGRID_OUTBOX" &
sendgrid_pid=$!
trap 'kill $sql_pid $sendgrid_pid; rm -rf "$SENDGRID_OUTBOX"' EXIT

for port in "$sql_port" "${sendgrid_url##*:}"; do
    for i in $(seq 50); do
        (echo >"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break
        sleep 0.2
    done
done

dotnet test --no-build
