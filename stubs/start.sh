#!/usr/bin/env bash
# The README's start command: builds, starts the stand-in patch server (stubs/PatchServer) on the
# url of src/rob_launcher_data.lst, runs `mono rob_launcher.exe rob://TOKEN` in an install folder
# (kept between runs) and stops the server when the launcher exits.
# Usage: bash stubs/start.sh [TOKEN] [INSTALL_FOLDER]
set -eu
cd "$(dirname "$0")/.."
token="${1:-token123}"
run="$PWD/.run"
install="${2:-$run/install}"
bin="$PWD/stubs/PatchServer/bin/Debug/net48"
export ROB_STANDIN_RECORD="${ROB_STANDIN_RECORD:-$run/standin.log}"

dotnet build stubs/PatchServer/PatchServer.csproj -nologo -v q
mkdir -p "$run/server" "$install"
mono "$bin/PatchServer.exe" "$run/server" &
server=$!
trap 'kill $server' EXIT
port=$(sed -n 's#^url=http://[^:/]*:\([0-9]*\)/.*#\1#p' "$bin/rob_launcher_data.lst")
until (echo > "/dev/tcp/127.0.0.1/$port") 2> /dev/null; do sleep 0.2; done

# A fresh install folder holds only what an installer leaves in it.
[ -f "$install/rob_launcher.exe" ] || cp "$bin/rob_launcher.exe" "$bin/rob_launcher_data.lst" "$install"
cd "$install"
export LANG=en_US.UTF-8
if [ -n "${DISPLAY:-}" ]; then
    mono rob_launcher.exe "rob://$token"
else
    xvfb-run -a mono rob_launcher.exe "rob://$token"
fi
echo "The stand-in's record: $ROB_STANDIN_RECORD"
