#!/usr/bin/env bash
# Builds the stand-in for the FlexNet licence client (it always refuses) as libIxdalinSTFlexClient.so with gcc.
# Usage: stubs/FlexClient/build.sh [output directory]   (default: $SNAP/bin)
# Skips the build when the library is newer than its source; replaces it in one step (a running program keeps its copy).
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
out="${1:-${SNAP:?give the output directory or set SNAP}/bin}"
so="$out/libIxdalinSTFlexClient.so"
if [[ -e "$so" && "$so" -nt "$here/IxdalinSTFlexClient.c" && "$so" -nt "$0" ]]; then
    exit 0
fi
mkdir -p "$out"
gcc -shared -fPIC -O2 -Wall -Wextra -fvisibility=hidden -o "$so.tmp" "$here/IxdalinSTFlexClient.c"
mv -f "$so.tmp" "$so"
