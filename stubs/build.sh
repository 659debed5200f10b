#!/usr/bin/env bash
# Builds the native stand-ins in stubs/ (see README).
set -e
cd "$(dirname "$0")"
