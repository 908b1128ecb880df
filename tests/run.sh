#!/usr/bin/env bash
# Runs the built tests with xunit's net48 console runner under Xvfb and Mono; prints "N passed, N failed".
cd "$(dirname "$0")"
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe 2>/dev/null | head -1)
out=bin/Debug/net48
export FONTCONFIG_PATH=/etc/fonts MONO_IOMAP=all LANG=${LANG:-en_US.UTF-8}
xvfb-run -a -s "-screen 0 1280x800x24" mono "$runner" "$out/Gallery.Tests.dll" -noshadow -noappdomain -parallel none -xml /tmp/gallery-tests.xml 2>&1 | tail -60
python3 - <<'PY'
import xml.etree.ElementTree as E, sys
try:
    a = E.parse('/tmp/gallery-tests.xml').getroot().find('assembly')
    t, f = int(a.get('total')), int(a.get('failed')) + int(a.get('errors', 0))
    p = int(a.get('passed'))
except Exception:
    t, f, p = 0, 1, 0
print(f"{p} passed, {f} failed")
sys.exit(1 if f or t == 0 else 0)
PY
