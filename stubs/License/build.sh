#!/bin/sh
# Builds the License.dll stand-in as <outdir>/libLicense.so and checks that it exports exactly the
# entry points that the C# DllImport("License.dll") declarations of 019_ToolboxCommon name.
set -e
root=$(cd "$(dirname "$0")/../.." && pwd)
out=${1:-.}
gcc -shared -fPIC -o "$out/libLicense.so" "$root/stubs/License/License.c"
nm -D --defined-only "$out/libLicense.so" | awk '$2 == "T" {print $3}' | sort > "$out/libLicense.exports"
grep -rh -A3 'DllImport("License.dll"' --include=*.cs "$root/019_ToolboxCommon/src" \
    | grep -o 'extern [A-Za-z]* [A-Za-z_0-9]*' | awk '{print $3}' | sort -u | diff - "$out/libLicense.exports"
rm "$out/libLicense.exports"
