#!/bin/sh
# Builds the service and serves src/ at http://127.0.0.1:8080/Service1.svc: Mono's ASP.NET FastCGI host behind nginx.
set -e
cd "$(dirname "$0")"
dotnet build src
export MONO_IOMAP=all
nginx -p "$PWD/" -c nginx.conf -g 'daemon off;' &
trap 'kill $!' EXIT
fastcgi-mono-server4 /applications=/:"$PWD/src/" /socket=tcp:127.0.0.1:9000
