#!/usr/bin/env bash
# Serves the worklist site on http://127.0.0.1:8080/: fastcgi-mono-server4 on 127.0.0.1:9000 behind
# nginx. Build first (dotnet build Momentum.sln); MariaDB must be up with worklist.sql loaded.
cd "$(dirname "$0")" || exit 1
export MONO_IOMAP=all
fastcgi-mono-server4 /applications=/:"$PWD" /socket=tcp:127.0.0.1:9000 > /tmp/worklist-fastcgi.log 2>&1 &
nginx -p "$PWD/" -c nginx.conf
