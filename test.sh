#!/usr/bin/env bash
# Builds every part and runs the tests under Mono; starts the services the tests need and stops them after.
set -u
cd "$(dirname "$0")"
dotnet build Selsano.sln -nologo -v q || exit 1

# The tests write the registry (licence trial, PowerLink): they get one of their own.
export MONO_IOMAP=all
export MONO_REGISTRY_PATH=$(mktemp -d)
work=$(mktemp -d)

# The directory and back office stand-ins, and the data service in a folder of its own with a fresh store.
stubs/ldap/start.sh 3389 "$work/ldap" || exit 1
python3 stubs/BackOffice/backoffice.py 8086 > "$work/backoffice.log" 2>&1 &
backoffice=$!
export SELSANO_IMDB_DIR="$work/imdb"
cp -r 014_SelsanoIMDBService/bin/Debug/net48 "$SELSANO_IMDB_DIR"
014_SelsanoIMDBService/imdb.sh start "$SELSANO_IMDB_DIR"
stop_services() {
    014_SelsanoIMDBService/imdb.sh stop "$SELSANO_IMDB_DIR"
    kill "$(cat "$work/ldap/slapd.pid")" "$backoffice"
}
trap stop_services EXIT

mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe \
    tests/bin/Debug/net48/Selsano.Tests.dll -noshadow -xml tests/bin/results.xml
rc=$?
python3 - <<'PY'
import xml.etree.ElementTree as ET
try:
    a = ET.parse("tests/bin/results.xml").getroot().find("assembly")
    print(f"{int(a.get('passed'))} passed, {int(a.get('failed')) + int(a.get('errors', 0))} failed")
except (OSError, ET.ParseError, AttributeError):
    print("0 passed, 1 failed")
PY
exit $rc
