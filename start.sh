#!/usr/bin/env bash
# Builds the API if needed and starts it on 127.0.0.1:8080 (fastcgi-mono-server4 behind nginx),
# with the stand-ins it needs: SQL Server on 127.0.0.1:1433, the mail server and the SAP gateway
# (their ports are SmtpPort and SapDeliveryUrl in src/Web.config).
set -euo pipefail
cd "$(dirname "$0")"
RUN=/var/tmp/CylinderRegisterAPI
setting() { sed -n "s|.*key=\"$1\" value=\"\([^\"]*\)\".*|\1|p" src/Web.config; }
mkdir -p "$RUN" "$(setting ComplaintImagesFolder)" "$(setting ChallanFolder)"

dotnet build src/CylinderRegisterAPI.csproj -nologo -v q
dotnet build stubs/SqlServer/SqlServer.csproj -nologo -v q -o "$RUN/SqlServer"

for service in fastcgi nginx sqlserver smtp sapgateway; do
    [ -f "$RUN/$service.pid" ] && kill "$(cat "$RUN/$service.pid")" 2>/dev/null || true
    rm -f "$RUN/$service.pid"
done
sleep 1

# the mail stand-in's certificate (Mono checks 127.0.0.1 as a DNS name), trusted by the system and so
# by Mono: update-ca-certificates runs cert-sync, which loses a new certificate whose subject is the
# old one's, hence the time in the subject
if [ ! -f "$RUN/smtp-cert.pem" ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/O=CylinderRegisterAPI mail stand-in $(date +%s)/CN=127.0.0.1" \
        -addext subjectAltName=DNS:localhost,IP:127.0.0.1,DNS:127.0.0.1 \
        -keyout "$RUN/smtp-key.pem" -out "$RUN/smtp-cert.pem" 2>/dev/null
    cp "$RUN/smtp-cert.pem" /usr/local/share/ca-certificates/cylinder-register-smtp.crt
    update-ca-certificates >/dev/null 2>&1
fi
setsid /usr/bin/python3 stubs/Smtp/smtp.py "$(setting SmtpPort)" "$RUN/Maildir" "$RUN/smtp-cert.pem" "$RUN/smtp-key.pem" >"$RUN/smtp.log" 2>&1 &
echo $! >"$RUN/smtp.pid"
sap=$(setting SapDeliveryUrl | sed 's|^http://127.0.0.1:\([0-9]*\)/.*|\1|')
setsid /usr/bin/python3 stubs/SapGateway/sap_gateway.py "$sap" "$RUN/sap-deliveries.jsonl" >"$RUN/sapgateway.log" 2>&1 &
echo $! >"$RUN/sapgateway.pid"

setsid dotnet "$RUN/SqlServer/SqlServer.dll" "$RUN/GasBooking_DB.sqlite" Database/GasBooking_DB.sql >"$RUN/sqlserver.log" 2>&1 &
echo $! >"$RUN/sqlserver.pid"

setsid fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 >"$RUN/fastcgi.log" 2>&1 &
echo $! >"$RUN/fastcgi.pid"
nginx -p "$PWD/" -c nginx.conf

for _ in $(seq 60); do
    code=$(curl -s -o /dev/null -w '%{http_code}' -X POST http://127.0.0.1:8080/api/Complaint/RegisterComplaint || true)
    [ "$code" = 401 ] && { echo "started on http://127.0.0.1:8080"; exit 0; }
    sleep 2
done
echo "the API did not answer; see $RUN/fastcgi.log and $RUN/nginx-error.log" >&2
exit 1
