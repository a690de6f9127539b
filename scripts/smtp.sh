#!/usr/bin/env bash
# Starts smtp4dev on this machine, unless it already answers: SMTP with implicit TLS on
# localhost:2525 (a localhost certificate that the machine trusts) and its web API on 127.0.0.1:5081.
set -euo pipefail
cd "$(dirname "$0")/.."
(exec 3<>/dev/tcp/127.0.0.1/2525) 2>/dev/null && exit 0
[ -x .tools/smtp4dev ] || dotnet tool install --tool-path .tools Rnwood.Smtp4dev --version 3.15.0 >/dev/null
CERT="$PWD/.tools/smtp-cert"
if [ ! -s "$CERT/cert.pem" ]; then
  mkdir -p "$CERT"
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=localhost" \
    -addext "subjectAltName=DNS:localhost,IP:127.0.0.1" -keyout "$CERT/key.pem" -out "$CERT/cert.pem" 2>/dev/null
fi
if ! cmp -s "$CERT/cert.pem" /usr/local/share/ca-certificates/brimedor-smtp.crt; then
  cp "$CERT/cert.pem" /usr/local/share/ca-certificates/brimedor-smtp.crt
  update-ca-certificates >/dev/null 2>&1
fi
nohup .tools/smtp4dev --hostname=localhost --smtpport=2525 --tlsmode=ImplicitTls \
  --tlscertificate="$CERT/cert.pem" --tlscertificateprivatekey="$CERT/key.pem" \
  --smtpallowanycredentials --imapport="" --pop3port="" --db="" --nousersettings \
  --urls=http://127.0.0.1:5081 > .tools/smtp4dev.log 2>&1 &
for _ in $(seq 60); do (exec 3<>/dev/tcp/127.0.0.1/2525) 2>/dev/null && exit 0; sleep 1; done
echo "smtp4dev did not start; see .tools/smtp4dev.log" >&2; exit 1
