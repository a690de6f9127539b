#!/usr/bin/env bash
# Starts the back end on http://127.0.0.1:5000 with what it needs: PostgreSQL, smtp4dev and the
# stand-in servers of stubs/ (OTP sign-in and Stripe) on http://127.0.0.1:5090.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/setup.sh
bash scripts/postgres.sh
bash scripts/smtp.sh
mkdir -p .tools
if ! (exec 3<>/dev/tcp/127.0.0.1/5090) 2>/dev/null; then
  nohup dotnet run --project stubs/StandIns > .tools/standins.log 2>&1 &
fi
cd src
exec dotnet run --urls "${URLS:-http://127.0.0.1:5000}"
