#!/usr/bin/env bash
# Stops what scripts/start.sh started.
cd "$(dirname "$0")/.."
RUN=$PWD/.run
[ -f "$RUN/nginx.pid" ] && nginx -c "$RUN/nginx.conf" -s stop
for p in fastcgi sqlserver smsgateway pushservice; do
  [ -f "$RUN/$p.pid" ] && { pkill -P "$(cat "$RUN/$p.pid")" 2>/dev/null; kill "$(cat "$RUN/$p.pid")" 2>/dev/null; rm -f "$RUN/$p.pid"; }
done
[ -f "$RUN/mailservice.pid" ] && { kill "$(cat "$RUN/mailservice.pid")" 2>/dev/null; rm -f "$RUN/mailservice.pid"; }
[ -f "$RUN/mail/postfix/main.cf" ] && postfix -c "$RUN/mail/postfix" stop >/dev/null 2>&1
[ -f "$RUN/mail/dovecot.conf" ] && dovecot -c "$RUN/mail/dovecot.conf" stop >/dev/null 2>&1
PGBIN=$(ls -d /usr/lib/postgresql/*/bin 2>/dev/null | sort -V | tail -1)
[ -d "$RUN/pg/data" ] && su postgres -c "$PGBIN/pg_ctl -D '$RUN/pg/data' -m fast stop" >/dev/null 2>&1
exit 0
