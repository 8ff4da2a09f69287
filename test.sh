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
cp -r web "$SELSANO_WEB_ROOT"

# The campaign processor's settings under c:\scripts4, which Mono maps to ./c:/scripts4 of the working folder.
mkdir -p "$work/c:/scripts4"
printf '%s' "$SELSANO_WEB_ROOT" > "$work/c:/scripts4/config.txt"
[ -f 002_SelsanoCampaignProcessor/CampaignProcessor.config ] && cp 002_SelsanoCampaignProcessor/CampaignProcessor.config "$work/c:/scripts4/"
# xunit runs each test assembly in the assembly's own folder: there, c: points at the same settings.
for dir in $(dirname $(find "$root/tests" -path '*/bin/Debug/net48/*.Tests.dll')); do rm -rf "$dir/c:" && ln -s "$work/c:" "$dir/c:"; done

# The directory and back office stand-ins, the data service in a folder of its own with a fresh store, and the
# web site (http://localhost/soltalor/) with $work as its working folder.
stubs/ldap/start.sh 3389 "$work/ldap" || exit 1
python3 stubs/BackOffice/backoffice.py 8086 > "$work/backoffice.log" 2>&1 &
backoffice=$!
# The SMTP stand-in on 127.0.0.1:25 (the product's SMTP server setting, localhost) keeps each mail in a Maildir.
export SELSANO_MAILDIR="$work/maildir"
mkdir -p "$SELSANO_MAILDIR/tmp" "$SELSANO_MAILDIR/new" "$SELSANO_MAILDIR/cur"
/usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:25 -c aiosmtpd.handlers.Mailbox "$SELSANO_MAILDIR" > "$work/smtp.log" 2>&1 &
smtp=$!
export SELSANO_IMDB_DIR="$work/imdb"
cp -r 014_SelsanoIMDBService/bin/Debug/net48 "$SELSANO_IMDB_DIR"
014_SelsanoIMDBService/imdb.sh start "$SELSANO_IMDB_DIR"
stop_services() {
    cd "$root"
    016_ASP/web.sh stop "$work"
    014_SelsanoIMDBService/imdb.sh stop "$SELSANO_IMDB_DIR"
    kill "$(cat "$work/ldap/slapd.pid")" "$backoffice" "$smtp"
}
trap stop_services EXIT
016_ASP/web.sh start "$work"

cd "$work"
mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe \
    $(find "$root/tests" -path '*/bin/Debug/net48/*.Tests.dll') -noshadow -xml "$work/results.xml"
rc=$?
python3 - "$work/results.xml" <<'PY'
import sys
import xml.etree.ElementTree as ET
try:
    assemblies = ET.parse(sys.argv[1]).getroot().findall("assembly")
    passed = sum(int(a.get("passed")) for a in assemblies)
    failed = sum(int(a.get("failed")) + int(a.get("errors", 0)) for a in assemblies)
    print(f"{passed} passed, {failed} failed")
except (OSError, ET.ParseError, TypeError):
    print("0 passed, 1 failed")
PY
exit $rc
