#!/usr/bin/env bash
# Installs from Debian what the back end and its tests need, when it is missing.
set -euo pipefail
missing=()
for pkg in postgresql ffmpeg openssl ca-certificates; do
  dpkg -s "$pkg" >/dev/null 2>&1 || missing+=("$pkg")
done
if [ ${#missing[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${missing[@]}" >/dev/null
fi
