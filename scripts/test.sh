#!/usr/bin/env bash
# Builds and runs every test, starting PostgreSQL first when it is not running.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/postgres.sh
dotnet test tests/Brimedor.Tests "$@"
