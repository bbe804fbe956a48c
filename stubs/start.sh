#!/usr/bin/env bash
# Starts RenneBex against the portal stand-in: builds when needed, starts stubs/portal.py on
# 127.0.0.1, points the built program's portal setting at it, runs the program under Mono (in
# Xvfb where there is no display) and stops the stand-in afterwards.
set -e
here=$(cd "$(dirname "$0")" && pwd)
out="$here/../src/bin/Debug/net48"
port=${PORTAL_PORT:-8765}
dotnet build "$here/../src/RenneBex.csproj" -nologo -v q
python3 "$here/portal.py" --port "$port" &
stub=$!
trap 'kill $stub' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null; do sleep 0.2; done
sed -i "s#<value>http[^<]*/datafeed/</value>#<value>http://127.0.0.1:$port/datafeed/</value>#" "$out/RenneBex.exe.config"
export MONO_IOMAP=all
if [ -n "$DISPLAY" ]; then mono "$out/RenneBex.exe"; else xvfb-run -a mono "$out/RenneBex.exe"; fi
