#!/bin/bash
# Starts the web pages' host: fastcgi-mono-server4 (127.0.0.1:9080) behind nginx on 127.0.0.1:8080,
# serving the repository root (build web/TimeCheckWeb.csproj first). What is already up is left as it is.
# Logs and nginx's files go to /tmp/timecheck-web.
set -e
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
RUN=/tmp/timecheck-web
mkdir -p "$RUN"

up() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

if ! up 9080; then
    setsid fastcgi-mono-server4 /applications=/:"$ROOT" /socket=tcp:127.0.0.1:9080 </dev/null >"$RUN/fastcgi.log" 2>&1 &
fi

if ! up 8080; then
    cat > "$RUN/nginx.conf" <<CONF
pid $RUN/nginx.pid;
error_log $RUN/error.log;
events {}
http {
    access_log off;
    server {
        listen 127.0.0.1:8080;
        root $ROOT;
        location / {
            fastcgi_pass 127.0.0.1:9080;
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
        }
    }
}
CONF
    nginx -p "$RUN" -c "$RUN/nginx.conf" </dev/null >"$RUN/nginx.log" 2>&1
fi

for i in $(seq 60); do
    if up 9080 && up 8080; then exit 0; fi
    sleep 1
done
echo "web.sh: the host did not start; see $RUN" >&2
exit 1
