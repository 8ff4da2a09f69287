#!/usr/bin/env bash
# Starts or stops the data service (IMDB) with Mono's mono-service, in the folder of its build:
#   imdb.sh start|stop [DIR]      DIR defaults to this part's bin/Debug/net48
# The store SelsanoStore.xml is kept in DIR. Stopping waits until the service has saved it.
set -eu
dir=$(cd "${2:-$(dirname "$0")/bin/Debug/net48}" && pwd)
case "$1" in
  start)
    # Mono's default (preemptive) thread suspend lets the LDAP client's reader thread crash the service as it ends.
    MONO_THREADS_SUSPEND=hybrid mono-service -l:"$dir/imdb.lock" -d:"$dir" "$dir/Selsano.IMDB.Service.exe"
    for i in $(seq 40); do [ -s "$dir/imdb.lock" ] && break; sleep 0.25; done
    sleep 2 ;;
  stop)
    if [ -s "$dir/imdb.lock" ]; then
      pid=$(cat "$dir/imdb.lock")
      kill -TERM "$pid" 2>/dev/null || true
      while kill -0 "$pid" 2>/dev/null; do sleep 0.25; done
      rm -f "$dir/imdb.lock"
    fi ;;
  *) echo "usage: $0 start|stop [DIR]"; exit 2 ;;
esac
