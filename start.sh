#!/bin/bash
# Starts the site: builds it if needed, then the SQL Server stand-in (127.0.0.1:14330),
# fastcgi-mono-server4 serving src/ and nginx on 127.0.0.1:8080. "./start.sh stop" ends them.
ROOT=$(cd "$(dirname "$0")" && pwd)
DATA=$ROOT/data
stop() {
  for name in nginx fastcgi sqlserver; do
    if [ -f "$DATA/$name.pid" ]; then
      pid=$(cat "$DATA/$name.pid")
      kill "$pid" 2>/dev/null
      for i in $(seq 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.2; done
      rm -f "$DATA/$name.pid"
    fi
  done
}
if [ "$1" = stop ]; then stop; exit 0; fi
set -e
mkdir -p "$DATA" "$ROOT/src/Upload" /tmp/backoffice-import
[ -f "$ROOT/src/bin/BackOffice.dll" ] || dotnet build "$ROOT/src/BackOffice.csproj" -nologo -v q
[ -f "$ROOT/stubs/SqlServer/bin/SqlServerStandIn.dll" ] || dotnet build "$ROOT/stubs/SqlServer/SqlServer.csproj" -nologo -v q -o "$ROOT/stubs/SqlServer/bin"
stop
(cd "$ROOT" && exec dotnet stubs/SqlServer/bin/SqlServerStandIn.dll db "$DATA/standin.db" > "$DATA/sqlserver.log" 2>&1) & echo $! > "$DATA/sqlserver.pid"
export MONO_IOMAP=all
(cd "$ROOT/src" && exec fastcgi-mono-server4 /applications=/:"$ROOT/src" /socket=tcp:127.0.0.1:9000 > "$DATA/fastcgi.log" 2>&1) & echo $! > "$DATA/fastcgi.pid"
sed "s|DATA|$DATA|g" "$ROOT/nginx.conf" > "$DATA/nginx.conf"
nginx -c "$DATA/nginx.conf" -g "daemon off;" & echo $! > "$DATA/nginx.pid"
for i in $(seq 60); do curl -sf -o /dev/null "http://127.0.0.1:8080/Login.aspx" && break; sleep 1; done
echo "Sign in at http://127.0.0.1:8080/Login.aspx"
