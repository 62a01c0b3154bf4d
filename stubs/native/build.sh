#!/usr/bin/env bash
# Builds each native stand-in stubs/native/<name>.c into stubs/native/lib/lib<name>.so,
# where Mono finds it through LD_LIBRARY_PATH (see README).
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
mkdir -p "$here/lib"
for c in "$here"/*.c; do
  [ -e "$c" ] || continue
  gcc -shared -fPIC -O2 -o "$here/lib/lib$(basename "$c" .c).so" "$c"
done
