#!/usr/bin/env bash
# Starts one of the programs on this machine with the stand-ins of stubs/ (the device stand-in and the
# update-server stand-in) inside a private network namespace, under Xvfb when no display is set.
# Usage: bash stubs/start.sh testmonkey|terminal|updater [program arguments]
set -e
cd "$(dirname "$0")/.."
bash stubs/build.sh
dotnet build Renmeza.sln -nologo -v q
T=006_TestMonkey/src/bin/Debug/net48
mkdir -p "$T/Utils" ~/Downloads ~/Desktop
cp -r 008_Renmeza/src/TorridonTerminal/bin/Debug/net48/. 007_Renmeza/src/Torridon_Updater_2/bin/Debug/net48/. "$T/Utils/"
for p in "TorridonTerminal:Torridon Terminal" "Torridon_Updater_2:Torridon Updater"; do
  mv "$T/Utils/${p%%:*}.exe" "$T/Utils/${p#*:}.exe"; mv "$T/Utils/${p%%:*}.exe.config" "$T/Utils/${p#*:}.exe.config"
done
DEVICES="2:breaker 3:mux 4:power"
case "$1" in
  testmonkey) EXE=$T/TestMonkey.exe ;;
  terminal) EXE=008_Renmeza/src/TorridonTerminal/bin/Debug/net48/TorridonTerminal.exe ;;
  updater) EXE=007_Renmeza/src/Torridon_Updater_2/bin/Debug/net48/Torridon_Updater_2.exe
           DEVICES="$DEVICES ttyUSB0:array ttyUSB1:breaker,serial=QTL2100-01-00002" ;;
  *) echo "usage: bash stubs/start.sh testmonkey|terminal|updater [arguments]"; exit 2 ;;
esac
shift
# The programs download updates over https: a certificate for updates.example, made once and
# trusted by Mono for this user, lets the update-server stand-in answer them.
PEM=~/.cache/update-stand-in
if [ ! -f $PEM.crt ]; then
  mkdir -p ~/.cache
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=updates.example -addext subjectAltName=DNS:updates.example -keyout $PEM.key -out $PEM.crt 2>/dev/null
  cert-sync --user $PEM.crt >/dev/null
fi
export PEM
if [ -z "${DISPLAY:-}" ]; then Xvfb :99 -screen 0 1280x1024x24 >/dev/null 2>&1 & export DISPLAY=:99; sleep 1; fi
export DEVICES
unshare -n bash -c 'ip link set lo up && ip route add default dev lo
  trap "kill \$(jobs -p) 2>/dev/null" EXIT
  python3 stubs/device/torridon_device.py $DEVICES &
  python3 stubs/update_server/update_server.py --port 8080 --tls $PEM.crt $PEM.key stubs/update_server/files &
  sleep 1
  http_proxy=http://127.0.0.1:8080 LD_PRELOAD=$PWD/stubs/ptyioctl/libptyioctl.so mono "$0" "$@"' "$EXE" "$@"
