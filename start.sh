#!/usr/bin/env bash
# Starts Skills Record on 127.0.0.1 and returns once it answers: builds it when needed, makes the database from
# src/App_Data/schema.sql when it is missing, then runs fastcgi-mono-server4 behind nginx.
#   ./start.sh          start          ./start.sh stop     stop the one on that port
# Environment: SKILLSRECORD_PORT (default 8080), SKILLSRECORD_DB (default src/App_Data/skillsrecord.db).
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
port=${SKILLSRECORD_PORT:-8080}
export SKILLSRECORD_DB=${SKILLSRECORD_DB:-$root/src/App_Data/skillsrecord.db}
run=$root/.run/$port

stop() {
  [ -f "$run/nginx.pid" ] && kill "$(cat "$run/nginx.pid")" 2>/dev/null || true
  [ -f "$run/fastcgi.pid" ] && kill "$(cat "$run/fastcgi.pid")" 2>/dev/null || true
  rm -f "$run"/*.pid "$run/fastcgi.sock"
}
if [ "${1:-}" = stop ]; then stop; exit 0; fi
stop
mkdir -p "$run"

if [ ! -f "$root/src/bin/SkillsRecord.dll" ] || [ -n "$(find "$root/src" "$root/framework" "$root/stubs" -name '*.cs' -newer "$root/src/bin/SkillsRecord.dll" -not -path '*/obj/*' | head -1)" ]; then
  dotnet build "$root/src/SkillsRecord.csproj" -nologo -v q >"$run/build.log" 2>&1 || { cat "$run/build.log"; exit 1; }
fi
[ -f "$SKILLSRECORD_DB" ] || sqlite3 "$SKILLSRECORD_DB" < "$root/src/App_Data/schema.sql"

fastcgi-mono-server4 /applications=/:"$root/src/" /socket=unix:"$run/fastcgi.sock" /logfile="$run/fastcgi.log" >"$run/fastcgi.out" 2>&1 &
echo $! > "$run/fastcgi.pid"
cat > "$run/nginx.conf" <<CONF
$( [ "$(id -u)" = 0 ] && echo "user root;" )
worker_processes 1;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events { worker_connections 64; }
http {
  access_log off;
  client_body_temp_path $run; fastcgi_temp_path $run; proxy_temp_path $run; uwsgi_temp_path $run; scgi_temp_path $run;
  server {
    listen 127.0.0.1:$port;
    root $root/src;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass unix:$run/fastcgi.sock;
    }
  }
}
CONF
nginx -c "$run/nginx.conf"
for _ in $(seq 1 120); do
  if curl -s -o /dev/null -m 60 "http://127.0.0.1:$port/Account/Login"; then
    code=$(curl -s -o /dev/null -w '%{http_code}' -m 60 "http://127.0.0.1:$port/Account/Login")
    [ "$code" = 200 ] && { echo "Skills Record: http://127.0.0.1:$port/ (database $SKILLSRECORD_DB)"; exit 0; }
  fi
  sleep 1
done
echo "Skills Record did not start; see $run" >&2
exit 1
