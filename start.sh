#!/usr/bin/env bash
# Builds the project, lays out the site in site/ and serves it on 127.0.0.1:$PORT (8080 by
# default) with fastcgi-mono-server4 behind nginx, until stopped.
set -euo pipefail
cd "$(dirname "$0")"
PORT=${PORT:-8080}
FASTCGI_PORT=$((PORT + 1))
site=$PWD/site
run=$(mktemp -d)
trap 'kill $(jobs -p) 2>/dev/null; rm -rf "$run"' EXIT
trap 'exit 0' INT TERM

dotnet build src --nologo -v q
rm -rf "$site"
mkdir -p "$site/bin" "$site/_admin"
cp src/bin/Debug/net48/*.dll "$site/bin/"
cp src/ADMIN/*.aspx stubs/operations.aspx "$site/_admin/"

cat > "$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx.pid;
events {}
http {
  access_log off;
  client_body_temp_path $run/body;
  proxy_temp_path $run/proxy;
  fastcgi_temp_path $run/fastcgi;
  server {
    listen 127.0.0.1:$PORT;
    root $site;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
    }
  }
}
CONF

fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:$FASTCGI_PORT &
nginx -e "$run/error.log" -c "$run/nginx.conf" &
echo "Serving http://127.0.0.1:$PORT/_admin/TimerjobCreation.aspx and http://127.0.0.1:$PORT/_admin/TimerjobSettings.aspx"
wait -n
