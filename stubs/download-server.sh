#!/bin/bash
# Stand-in for the vendor's download server: serves VDMS.zip (a placeholder VDMS.accde
# and the msodbcsql stand-in as msodbcsql.msi) on http://127.0.0.1:8080/.
set -e
here="$(cd "$(dirname "$0")" && pwd)"
dotnet build -nologo -v q "$here/msodbcsql" >&2
dir="$(mktemp -d)"
echo "VDMS placeholder" > "$dir/VDMS.accde"
cp "$here/msodbcsql/bin/Debug/net48/msodbcsql.exe" "$dir/msodbcsql.msi"
(cd "$dir" && python3 -m zipfile -c VDMS.zip VDMS.accde msodbcsql.msi && rm VDMS.accde msodbcsql.msi)
cd "$dir" && exec python3 -m http.server --bind 127.0.0.1 8080
