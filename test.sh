#!/usr/bin/env bash
# Builds every part and runs the tests under Mono; starts the services the tests need and stops them after.
set -u
cd "$(dirname "$0")"
root=$(pwd)
# One run at a time on a machine: the data service's IPC port name is machine-wide.
exec 9>/tmp/selsano-services.lock
flock 9
dotnet build Selsano.sln -nologo -v q || exit 1

# The tests write the registry (licence trial, PowerLink): they get one of their own.
export MONO_IOMAP=all
export MONO_REGISTRY_PATH=$(mktemp -d)
work=$(mktemp -d)

# The web root, copied as the tests write into it (login.xml, uploads); the web site serves the copy.
export SELSANO_WEB_ROOT="$work/web"

# The campaign processor's settings under c:\scripts4, which Mono maps to ./c:/scripts4 of the working folder: the
# web host's start lays them out in $work. xunit runs each test assembly in the assembly's own folder: there, c:
# points at the same settings.
for dir in $(dirname $(find "$root/tests" -path '*/bin/Debug/net48/*.Tests.dll')); do rm -rf "$dir/c:" && ln -s "$work/c:" "$dir/c:"; done

# The directory and back office stand-ins.
stubs/ldap/start.sh 3389 "$work/ldap" || exit 1
python3 stubs/BackOffice/backoffice.py 8086 > "$work/backoffice.log" 2>&1 &
backoffice=$!
# The SMTP stand-in on 127.0.0.1:25 (the product's SMTP server setting, localhost) keeps each mail in a Maildir.
export SELSANO_MAILDIR="$work/maildir"
mkdir -p "$SELSANO_MAILDIR/tmp" "$SELSANO_MAILDIR/new" "$SELSANO_MAILDIR/cur"
/usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:25 -c aiosmtpd.handlers.Mailbox "$SELSANO_MAILDIR" > "$work/smtp.log" 2>&1 &
smtp=$!
export SELSANO_IMDB_DIR="$work/imdb"
# The data service from a fresh copy with a fresh store, and the web site (http://localhost/soltalor/) on a fresh
# copy of the web root, with $work as its working folder.
start_services() {
    cd "$root"
    rm -rf "$SELSANO_IMDB_DIR" "$SELSANO_WEB_ROOT"
    cp -r Selsano.IMDB.Service/bin/Debug/net48 "$SELSANO_IMDB_DIR"
    cp -r web "$SELSANO_WEB_ROOT"
    Selsano.IMDB.Service/imdb.sh start "$SELSANO_IMDB_DIR"
    quameBex/web.sh start "$work"
    cd "$work"
}
stop_services() {
    cd "$root"
    quameBex/web.sh stop "$work"
    Selsano.IMDB.Service/imdb.sh stop "$SELSANO_IMDB_DIR"
    cd "$work"
}
trap 'stop_services; kill "$(cat "$work/ldap/slapd.pid")" "$backoffice" "$smtp"' EXIT
start_services

# Mono's LDAP client (under System.DirectoryServices) races its reader thread when a connection closes, and now and
# then that kills the process (an ObjectDisposedException on the reader thread, or a segmentation fault as the
# thread ends). Each test project runs in a runner of its own; when the runner, the data service or the web host
# died under it, or the runner hung (once seen: at its exit, as Mono unloads the tests' application domain), the
# project runs again (up to five times) on freshly started services. A failing test fails each time.
# Whether the process of a pid file runs (a process that died stays a zombie until it is reaped).
alive() { [ -s "$1" ] && ps -o stat= -p "$(cat "$1")" | grep -q '^[^Z]'; }
rc=0
results=()
for dll in $(find "$root/tests" -path '*/bin/Debug/net48/*.Tests.dll'); do
    name=$(basename "$dll" .dll)
    results+=("$work/$name.xml")
    for attempt in 1 2 3 4 5; do
        rm -f "$work/$name.xml"
        timeout 600 mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe "$dll" -noshadow \
            -xml "$work/$name.xml"
        result=$?
        [ $result -ne 124 ] && [ -s "$work/$name.xml" ] && alive "$SELSANO_IMDB_DIR/imdb.lock" && alive "$work/fastcgi.pid" && break
        echo "A process died or hung under $name (attempt $attempt); starting the services again."
        stop_services
        start_services
    done
    [ $result -ne 0 ] && rc=1
done
python3 - "${results[@]}" <<'PY'
import sys
import xml.etree.ElementTree as ET
passed = failed = 0
for path in sys.argv[1:]:
    try:
        for a in ET.parse(path).getroot().findall("assembly"):
            passed += int(a.get("passed"))
            failed += int(a.get("failed")) + int(a.get("errors", 0))
    except (OSError, ET.ParseError, TypeError):
        failed += 1
print(f"{passed} passed, {failed} failed")
PY
exit $rc
