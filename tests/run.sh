#!/usr/bin/env bash
# Runs the built tests with xunit's net48 console runner under Xvfb and Mono, one process per test
# class (each class starts the program its own way); prints "N passed, N failed".
cd "$(dirname "$0")"
runner=~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
dll=bin/Debug/net48/Gallery.Tests.dll
export FONTCONFIG_PATH=/etc/fonts MONO_IOMAP=all LANG=${LANG:-en_US.UTF-8}
results=$(mktemp -d)
for class in $(grep -ho "public class [A-Za-z]*Tests\b" *.cs | awk '{print $3}' | sort -u); do
  timeout 900 xvfb-run -a -s "-screen 0 1280x800x24" mono "$runner" "$dll" -noshadow -noappdomain \
    -parallel none -class "Gallery.Tests.$class" -xml "$results/$class.xml" 2>&1 |
    grep -E "\[FAIL\]|^\s+(Assert|System\.|Expected|Actual)|Total:" | head -40
  [ -s "$results/$class.xml" ] || echo "$class: the runner ended without results"
  echo "$class" >> "$results/classes"
done
python3 - "$results" <<'PY'
import xml.etree.ElementTree as E, sys, os
d = sys.argv[1]; p = f = 0
for c in open(os.path.join(d, 'classes')).read().split():
    x = os.path.join(d, c + '.xml')
    try:
        a = E.parse(x).getroot().find('assembly')
        p += int(a.get('passed')); f += int(a.get('failed')) + int(a.get('errors', 0))
    except Exception:
        f += 1
print(f"{p} passed, {f} failed")
sys.exit(1 if f or p == 0 else 0)
PY
