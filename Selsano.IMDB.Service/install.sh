#!/usr/bin/env bash
# Runs the data service's installer (ProjectInstaller) with Mono's installutil on a virtual X display, in
# the folder of the service's build (default bin/Debug/net48), and presses OK in its Configuration dialog.
# installutil reads the settings of its own config file, so it runs from a copy beside the service whose
# config is the service's: the back office URL then points at its stand-in (stubs/BackOffice/backoffice.py,
# which must be running). Mono's installutil prints no exception message, so the product's own messages
# are shown from Mono's exception trace.
set -eu
dir=$(cd "${1:-$(dirname "$0")/bin/Debug/net48}" && pwd)
cp /usr/lib/mono/4.5/installutil.exe "$dir/installutil.exe"
cp "$dir/Selsano.IMDB.Service.exe.config" "$dir/installutil.exe.config"
cat > "$dir/installutil.sh" <<'RUN'
MONO_ENV_OPTIONS="--trace=E:System.Exception" mono installutil.exe Selsano.IMDB.Service.exe > installutil.log 2>&1 &
for i in $(seq 120); do w=$(xdotool search --name "soltalor IMDB Configuration" 2>/dev/null | head -1) && [ -n "$w" ] && break; sleep 0.5; done
echo "Configuration dialog opened: pressing OK"
sleep 1; xdotool windowfocus --sync "$w"; xdotool key Return
wait
RUN
cd "$dir" && xvfb-run -a bash installutil.sh
grep -E "^M: |installer|Unable|EXCEPTION handling: System.Exception:" "$dir/installutil.log" | sed 's/^\[[^]]*\] EXCEPTION handling: //'
