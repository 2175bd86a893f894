#!/usr/bin/env bash
# Builds every project of the solution and runs the xunit tests under Mono (windows under Xvfb).
set -u
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
dotnet build CityViewer.sln -nologo -v:q -clp:ErrorsOnly || exit 1
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
rm -f bin/test-results.xml
# -noappdomain: under Mono, unloading the test domain can time out in WinForms finalizers
timeout 1800 xvfb-run -a mono "$runner" bin/Tests.dll -noshadow -noappdomain -parallel none -xml bin/test-results.xml
rc=$?
python3 - bin/test-results.xml <<'PY'
import sys, xml.etree.ElementTree as ET
try:
    a = ET.parse(sys.argv[1]).getroot().find('assembly')
    print("%s passed, %s failed, %s skipped" % (a.get('passed'), int(a.get('failed')) + int(a.get('errors', 0)), a.get('skipped')))
except Exception as e:
    print("no test results: %s" % e)
PY
exit $rc
