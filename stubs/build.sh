#!/usr/bin/env bash
# Builds the native stand-ins (TIPro device, licence library) into stubs/bin, under the names
# the .NET loader looks for; start the service or the tests with LD_LIBRARY_PATH=stubs/bin.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p bin
gcc -shared -fPIC -O2 -Wall -o bin/libTiproHidApi.dll.so tipro/tiprohidapi.c
gcc -shared -fPIC -O2 -Wall -o bin/libFNEWrapper.dll.so licence/fnewrapper.c
