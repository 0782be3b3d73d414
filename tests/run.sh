#!/usr/bin/env bash
# Builds the modem-line stand-in and runs every test under Xvfb with it preloaded.
set -euo pipefail
cd "$(dirname "$0")/.."
mkdir -p stubs/modemlines/bin
gcc -shared -fPIC -O2 -o stubs/modemlines/bin/libmodemlines.so stubs/modemlines/modemlines.c -ldl
LD_PRELOAD="$PWD/stubs/modemlines/bin/libmodemlines.so" xvfb-run -a dotnet test
