#!/usr/bin/env bash
# Builds the native stand-ins in stubs/ (see README).
set -e
cd "$(dirname "$0")"
gcc -shared -fPIC -O2 -o user32/libuser32stub.so user32/user32stub.c
gcc -shared -fPIC -O2 -o ptyioctl/libptyioctl.so ptyioctl/ptyioctl.c -ldl
