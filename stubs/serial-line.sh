#!/usr/bin/env bash
# Stand-in for a serial line with the device on it: builds the ioctl shim and the device, opens a
# pseudo-terminal pair with socat, starts the device (slave address 1, 200 registers) on one end,
# runs the given command with LD_PRELOAD set to the shim and SERIAL_PORT set to the other end,
# and stops what it started. The device's log goes to DEVICE_LOG (by default a file that is
# removed at the end).
# Usage: bash stubs/serial-line.sh COMMAND [ARGS...]
set -eu
here=$(cd "$(dirname "$0")" && pwd)
dir=$(mktemp -d)
pids=
trap 'kill $pids 2>/dev/null || true; wait; rm -rf "$dir"' EXIT
gcc -shared -fPIC -o "$dir/ioctl-shim.so" "$here/ioctl-shim.c" -ldl
dotnet build "$here/Device" -o "$dir/device" -nologo -v q > "$dir/build.log" || { cat "$dir/build.log"; exit 1; }
socat pty,raw,echo=0,link="$dir/device-end" pty,raw,echo=0,link="$dir/program-end" &
pids="$!"
until [ -e "$dir/device-end" ] && [ -e "$dir/program-end" ]; do sleep 0.1; done
export LD_PRELOAD="$dir/ioctl-shim.so" SERIAL_PORT="$dir/program-end" DEVICE_LOG="${DEVICE_LOG:-$dir/device.log}"
: > "$DEVICE_LOG"
mono "$dir/device/Device.exe" "$dir/device-end" 1 200 >> "$DEVICE_LOG" &
pids="$pids $!"
until [ -s "$DEVICE_LOG" ]; do sleep 0.1; done
"$@"
