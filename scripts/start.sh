#!/usr/bin/env bash
# Starts TMS on this machine: installs what is missing, builds, loads db/ into a fresh database
# through the SQL Server stand-in, then starts the stand-in, the site (fastcgi-mono-server4) and nginx.
set -euo pipefail
cd "$(dirname "$0")/.."
ROOT=$PWD RUN=$PWD/.run
PGPORT=${PGPORT:-5433} SQLPORT=${SQLPORT:-1433} FCGIPORT=${FCGIPORT:-9000} PORT=${PORT:-8080}
SMSPORT=${SMSPORT:-8025} PUSHPORT=${PUSHPORT:-8026}
export MONO_IOMAP=all

need=()
command -v mono >/dev/null || need+=(mono-complete)
command -v fastcgi-mono-server4 >/dev/null || need+=(mono-fastcgi-server4)
command -v nginx >/dev/null || need+=(nginx)
ls /usr/lib/postgresql/*/bin/initdb >/dev/null 2>&1 || need+=(postgresql)
command -v postfix >/dev/null || need+=(postfix)
[ -x /usr/lib/dovecot/pop3 ] && [ -x /usr/lib/dovecot/lmtp ] || need+=(dovecot-pop3d dovecot-lmtpd)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi
PGBIN=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)

dotnet build -nologo -v q TMS.csproj
dotnet build -nologo -v q MailService/MailService.csproj
dotnet build -nologo -v q -o .run/sqlserver stubs/SqlServer/SqlServer.csproj
dotnet build -nologo -v q -o .run/smsgateway stubs/SmsGateway/SmsGateway.csproj
dotnet build -nologo -v q -o .run/pushservice stubs/PushService/PushService.csproj

bash scripts/stop.sh >/dev/null 2>&1 || true
rm -rf "$RUN/pg"; mkdir -p "$RUN/pg" "$RUN/log"
chown -R postgres "$RUN/pg"
su postgres -c "$PGBIN/initdb -D '$RUN/pg/data' -A trust -U postgres" >"$RUN/log/initdb.log"
su postgres -c "$PGBIN/pg_ctl -D '$RUN/pg/data' -o '-p $PGPORT -k $RUN/pg -c listen_addresses=127.0.0.1' -l '$RUN/pg/postgres.log' -w start" >/dev/null
psql -q -h 127.0.0.1 -p "$PGPORT" -U postgres -c "CREATE DATABASE tms" >/dev/null
PG="Host=127.0.0.1;Port=$PGPORT;Username=postgres;Database=tms"
dotnet .run/sqlserver/SqlServerStandIn.dll --pg "$PG" --load db
nohup dotnet .run/sqlserver/SqlServerStandIn.dll --port "$SQLPORT" --pg "$PG" >"$RUN/log/sqlserver.log" 2>&1 &
echo $! >"$RUN/sqlserver.pid"
# the SMS gateway and the push service stand-ins keep what they receive in .run/sms and .run/push
rm -rf "$RUN/sms" "$RUN/push"
nohup dotnet .run/smsgateway/SmsGateway.dll --port "$SMSPORT" --out "$RUN/sms/received.txt" >"$RUN/log/smsgateway.log" 2>&1 &
echo $! >"$RUN/smsgateway.pid"
nohup dotnet .run/pushservice/PushService.dll --port "$PUSHPORT" --out "$RUN/push/received.txt" >"$RUN/log/pushservice.log" 2>&1 &
echo $! >"$RUN/pushservice.pid"

# the mail server: Postfix (SMTP 127.0.0.1:25) and Dovecot (POP3 127.0.0.1:110) for the domain tms.test
MAIL=$RUN/mail
rm -rf "$MAIL"; mkdir -p "$MAIL/postfix" "$MAIL/spool"
fill="s#@RUN@#$RUN#g; s#@UID@#$(id -u mail)#g; s#@GID@#$(id -g mail)#g"
sed -e "$fill" scripts/mail/main.cf >"$MAIL/postfix/main.cf"
sed -e "$fill" scripts/mail/master.cf >"$MAIL/postfix/master.cf"
sed -e "$fill" scripts/mail/dovecot.conf >"$MAIL/dovecot.conf"
install -d -o mail -g mail "$MAIL/boxes"
postfix -c "$MAIL/postfix" start
dovecot -c "$MAIL/dovecot.conf"

mkdir -p web/Log web/Email web/JSON web/Upload web/temp web/Images
# the site names its folders relative to the working directory (EmailFolder "Email", ...)
(cd web && exec nohup fastcgi-mono-server4 /applications=/:"$ROOT/web" /socket=tcp:127.0.0.1:$FCGIPORT >"$RUN/log/fastcgi.log" 2>&1) &
echo $! >"$RUN/fastcgi.pid"
sed -e "s#@PORT@#$PORT#; s#@FCGIPORT@#$FCGIPORT#; s#@ROOT@#$ROOT#; s#@RUN@#$RUN#" scripts/nginx.conf >"$RUN/nginx.conf"
nginx -c "$RUN/nginx.conf"
# the mail service (MailService/): mailboxes into tickets, queued mails and SMS out; it shares web/ with the site
(cd web && exec nohup mono ../MailService/bin/MailService.exe >"$RUN/log/mailservice.log" 2>&1) &
echo $! >"$RUN/mailservice.pid"

for i in $(seq 1 120); do
  curl -sf -o /dev/null -m 60 "http://127.0.0.1:$PORT/Login.aspx" && break
  sleep 1
done
echo "TMS is running at http://127.0.0.1:$PORT/Login.aspx  (user admin, password admin)"
