#!/bin/bash
# Serves Handler.ashx on http://localhost:12131: Mono's ASP.NET host (fastcgi-mono-server4) behind nginx.
# Stays in the foreground; Ctrl+C or a kill stops both.
cd "$(dirname "$0")"
trap exit INT TERM
trap 'kill $(jobs -p) 2>/dev/null' EXIT
fastcgi-mono-server4 /applications=/:"$PWD" /socket=tcp:127.0.0.1:9131 &
nginx -p "$PWD" -c nginx.conf &
wait -n
