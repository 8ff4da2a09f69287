#!/usr/bin/env bash
# Runs the example that plays Exchange Server's part for the store connector (part 004):
#   start.sh [from] [to]
# The data service must be running (Selsano.IMDB.Service/imdb.sh start). The campaign processor reads
# c:\scripts4\config.txt (the web root, no newline) and c:\scripts4\CampaignProcessor.config; under
# MONO_IOMAP=all they are ./c:/scripts4 of the working folder, laid out here in a folder of its own.
set -eu
here=$(cd "$(dirname "$0")" && pwd)
root=$(cd "$here/../../.." && pwd)
work=$(mktemp -d)
trap 'rm -rf "$work"' EXIT
mkdir -p "$work/c:/scripts4"
printf '%s' "$root/web" > "$work/c:/scripts4/config.txt"
cp "$root/Selsano.CampaignProcessor/CampaignProcessor.config" "$work/c:/scripts4/"
cd "$work"
MONO_IOMAP=all mono "$here/bin/Debug/net48/Exchange.Example.exe" "$@"
