#!/usr/bin/env bash
# ./run.sh test  : install what is missing, start PostgreSQL, build, serve the site on http://127.0.0.1:8080,
#                  run the tests, then stop what it started.
# ./run.sh serve : the same without the tests; serves until stopped (Ctrl-C).
set -euo pipefail
mode=${1:-serve}
root=$(cd "$(dirname "$0")" && pwd)
site=$root/src
run=$root/.run
export MONO_IOMAP=all

packages="mono-complete mono-fastcgi-server4 nginx-light libgdiplus postgresql tesseract-ocr"
if ! dpkg -s $packages >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $packages >/dev/null
fi
(cd "$site" && npm install --silent --no-audit --no-fund)

# PostgreSQL: the role, the database and the schema
version=$(ls /etc/postgresql | sort -n | tail -1)
pg_ctlcluster "$version" main start 2>/dev/null || true
until su postgres -c "pg_isready -q -h 127.0.0.1"; do sleep 1; done
psql_admin() { su postgres -c "psql -q -v ON_ERROR_STOP=1 $*"; }
psql_admin "-tAc \"SELECT 1 FROM pg_roles WHERE rolname='digitalsign712'\"" | grep -q 1 ||
    psql_admin "-c \"CREATE ROLE digitalsign712 LOGIN PASSWORD 'digitalsign712'\""
psql_admin "-tAc \"SELECT 1 FROM pg_database WHERE datname='digitalsign712'\"" | grep -q 1 ||
    psql_admin "-c \"CREATE DATABASE digitalsign712 OWNER digitalsign712\""
PGPASSWORD=digitalsign712 psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U digitalsign712 -d digitalsign712 -f "$site/App_Data/schema.sql"

dotnet build "$site/Digitalsign712.csproj" -nologo -v q

# the site: fastcgi-mono-server4 behind nginx
mkdir -p "$run"
cat > "$run/nginx.conf" <<CONF
daemon off; pid $run/nginx.pid; error_log $run/nginx-error.log;
events {}
http { access_log off;
  client_body_temp_path $run/b; fastcgi_temp_path $run/f; proxy_temp_path $run/p; uwsgi_temp_path $run/u; scgi_temp_path $run/s;
  server { listen 127.0.0.1:8080; root $site;
    location / { fastcgi_pass 127.0.0.1:9000; include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO ""; fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name; } } }
CONF
fastcgi-mono-server4 /applications=/:"$site"/ /socket=tcp:127.0.0.1:9000 > "$run/mono.log" 2>&1 &
mono_pid=$!
nginx -c "$run/nginx.conf" &
nginx_pid=$!
trap 'kill $nginx_pid $mono_pid 2>/dev/null || true' EXIT
until curl -sf -m 120 -o /dev/null http://127.0.0.1:8080/Login/Login; do
    kill -0 $mono_pid || { cat "$run/mono.log"; exit 1; }
    sleep 2
done
echo "serving http://127.0.0.1:8080/"

if [ "$mode" = test ]; then
    dotnet test "$root/tests/Digitalsign712.Tests.csproj" -nologo
else
    wait $mono_pid
fi
