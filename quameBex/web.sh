#!/usr/bin/env bash
# Serves the web site (the web root web/, built by quameBex.csproj into web/bin) as IIS did, with nginx in
# front of Mono's fastcgi-mono-server4 on 127.0.0.1, at http://localhost:$PORT/soltalor/ :
#   web.sh start|stop [DIR]    DIR is the host's working folder, default /tmp/selsano-web
# Start the data service (Selsano.IMDB.Service/imdb.sh start) first. DIR gets c:/scripts4/config.txt (the web
# root's path, for the campaign processor) and its CampaignProcessor.config, nginx's files and the host's log.
# SELSANO_WEB_ROOT serves another copy of the web root.
set -eu
PORT=${SELSANO_WEB_PORT:-80}
FASTCGI_PORT=9005
root=$(cd "$(dirname "$0")/.." && pwd)
webroot=$(cd "${SELSANO_WEB_ROOT:-$root/web}" && pwd)
mkdir -p "${2:-/tmp/selsano-web}"
dir=$(cd "${2:-/tmp/selsano-web}" && pwd)
case "$1" in
  start)
    mkdir -p "$dir/c:/scripts4" "$dir/nginx"
    printf '%s' "$webroot" > "$dir/c:/scripts4/config.txt"
    [ -f "$root/Selsano.CampaignProcessor/CampaignProcessor.config" ] && cp "$root/Selsano.CampaignProcessor/CampaignProcessor.config" "$dir/c:/scripts4/"
    cat > "$dir/nginx/nginx.conf" <<CONF
user root;
pid $dir/nginx/nginx.pid;
error_log $dir/nginx/error.log;
events {}
http {
    access_log off;
    client_max_body_size 20m;
    client_body_temp_path $dir/nginx;
    server {
        listen 127.0.0.1:$PORT;
        location = /soltalor { return 301 /soltalor/; }
        # As IIS, the site's data and assemblies are not served.
        location ~* ^/soltalor/(App_Data|bin)/ { return 404; }
        location ~ ^/soltalor(/.*)\$ {
            fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME $webroot\$1;
            fastcgi_param PATH_INFO "";
        }
    }
}
CONF
    (cd "$dir" && MONO_IOMAP=all exec fastcgi-mono-server4 /applications=/soltalor:"$webroot" \
        /socket=tcp:127.0.0.1:$FASTCGI_PORT > "$dir/web.log" 2>&1) &
    echo $! > "$dir/fastcgi.pid"
    nginx -c "$dir/nginx/nginx.conf" -p "$dir/nginx" -e "$dir/nginx/error.log"
    # The first request compiles the site; the start ends when the login page answers.
    for i in $(seq 120); do
      python3 -c "import urllib.request; urllib.request.urlopen('http://127.0.0.1:$PORT/soltalor/index.aspx', timeout=60)" 2>/dev/null && exit 0
      sleep 0.5
    done
    echo "web site did not answer, see $dir/web.log" >&2; exit 1 ;;
  stop)
    [ -s "$dir/nginx/nginx.pid" ] && kill "$(cat "$dir/nginx/nginx.pid")" 2>/dev/null || true
    [ -s "$dir/fastcgi.pid" ] && kill "$(cat "$dir/fastcgi.pid")" 2>/dev/null || true
    # A new start needs the ports free: wait until both have gone.
    for pidfile in "$dir/nginx/nginx.pid" "$dir/fastcgi.pid"; do
      while [ -s "$pidfile" ] && kill -0 "$(cat "$pidfile")" 2>/dev/null; do sleep 0.25; done
    done
    rm -f "$dir/fastcgi.pid" ;;
  *) echo "usage: $0 start|stop [DIR]"; exit 2 ;;
esac
