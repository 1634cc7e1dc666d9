#!/usr/bin/env bash
# Builds SuperMag with the Windows API stand-in of stubs/ and runs it under Mono on X:
#   ./run.sh [/hide]   starts the program, with Xvfb where there is no DISPLAY and trayer as the tray
#   ./run.sh test      builds and runs the tests
set -e
pids=""
trap 'kill $pids 2>/dev/null' EXIT
cd "$(dirname "$0")"
mkdir -p bin/stub
gcc -shared -fPIC -O2 -o bin/stub/libwinstub.so stubs/winstub.c -lX11 -lpthread -ldl
export LD_LIBRARY_PATH="$PWD/bin/stub" MONO_CONFIG="$PWD/stubs/mono.config" FONTCONFIG_FILE="$PWD/stubs/fonts.conf"
export MONO_HELP_VIEWER=xchm
if [ -z "$DISPLAY" ]; then
    export DISPLAY=:37
    Xvfb $DISPLAY -screen 0 1024x768x24 >/dev/null 2>&1 &
    pids="$!"
    for i in $(seq 50); do [ -e /tmp/.X11-unix/X37 ] && break; sleep 0.1; done
fi
if [ "$1" = test ]; then
    dotnet test tests
    exit
fi
dotnet build SuperMag.csproj
trayer >/dev/null 2>&1 &
pids="$pids $!"
cd bin/Debug/net48
mono SuperMag.exe "$@"
