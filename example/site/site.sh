#!/usr/bin/env bash
# Serves the parts' pages as SharePoint would: nginx in front of fastcgi-mono-server4, both on 127.0.0.1.
#   example/site/site.sh start   lays the site out in $SITE_ROOT (bin/, web.config, farm file, /_admin, /_layouts, the list page) and starts both
#   example/site/site.sh stop    stops both by their pids
# Settings: SITE_PORT (8080), FASTCGI_PORT (9080), SITE_ROOT (/tmp/sharepoint-site). Build first: dotnet build
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
top=$(cd "$here/../.." && pwd)
port=${SITE_PORT:-8080}
fastcgi=${FASTCGI_PORT:-9080}
root=${SITE_ROOT:-/tmp/sharepoint-site}

stop() {
  for p in "$root"/*.pid; do
    [ -f "$p" ] && kill "$(cat "$p")" 2>/dev/null || true
    rm -f "$p"
  done
}

case "${1:-}" in
  stop) stop ;;
  start)
    stop
    rm -rf "$root" && mkdir -p "$root/bin" "$root/_admin" "$root/_layouts" "$root/logs"
    cp "$top"/example/host/bin/Debug/net48/*.dll "$root/bin/"
    cp -r "$here"/web.config "$here"/Lists "$top"/example/farm.xml "$root/"
    for part in "$top"/0*/; do
      [ -d "$part/ADMIN" ] && cp -r "$part"/ADMIN/. "$root/_admin/"
      [ -d "$part/LAYOUTS" ] && cp -r "$part"/LAYOUTS/. "$root/_layouts/"
    done
    cat > "$root/nginx.conf" <<CONF
worker_processes 1;
error_log $root/logs/error.log;
pid $root/logs/nginx.pid;
events { worker_connections 64; }
http {
  access_log off;
  client_body_temp_path $root/logs;
  fastcgi_temp_path $root/logs;
  server {
    listen 127.0.0.1:$port;
    location / {
      root $root;
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_pass 127.0.0.1:$fastcgi;
    }
  }
}
CONF
    fastcgi-mono-server4 /applications=/:"$root" /socket=tcp:127.0.0.1:$fastcgi > "$root/logs/fastcgi.log" 2>&1 &
    echo $! > "$root/fastcgi.pid"
    nginx -c "$root/nginx.conf" -g 'daemon off;' &
    echo $! > "$root/nginx.pid"
    for i in $(seq 60); do
      curl -sf -o /dev/null "http://127.0.0.1:$port/_layouts/PrintList.aspx" && { echo "site at http://127.0.0.1:$port/"; exit 0; }
      sleep 2
    done
    echo "site did not start; see $root/logs" >&2
    exit 1 ;;
  *) echo "usage: $0 start|stop" >&2; exit 2 ;;
esac
