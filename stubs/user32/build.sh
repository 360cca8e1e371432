#!/usr/bin/env bash
# Builds the user32 stand-in (libuser32.so) beside this script when it is missing or older than its source.
set -euo pipefail
cd "$(dirname "$0")"
[ libuser32.so -nt user32.c ] || cc -shared -fPIC -O2 -o libuser32.so user32.c -ldl
