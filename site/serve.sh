#!/usr/bin/env bash
# Serves this site, the back-office pages, on 127.0.0.1 at the port given first (8080 if none)
# through Debian's mono-fastcgi-server4 behind nginx-light, until it is stopped.
set -e
site=$(cd "$(dirname "$0")" && pwd)
port=${1:-8080}
[ -f "$site/bin/BackOffice.dll" ] || dotnet build "$site/../BackOffice/BackOffice.csproj"
run=$(mktemp -d)
cat > "$run/nginx.conf" <<EOF
user root;
daemon off;
pid $run/nginx.pid;
error_log $run/error.log;
events {}
http {
  access_log off;
  client_body_temp_path $run/body;
  fastcgi_temp_path $run/fastcgi;
  server {
    listen 127.0.0.1:$port;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME $site\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_pass unix:$run/fastcgi.socket;
    }
  }
}
EOF
trap 'exit' TERM INT
trap 'kill $(jobs -p) 2>/dev/null; rm -rf "$run"' EXIT
fastcgi-mono-server4 --applications=/:"$site" --socket=unix:"$run/fastcgi.socket" &
nginx -c "$run/nginx.conf" -p "$run" &
wait
