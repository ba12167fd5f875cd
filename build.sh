#!/usr/bin/env bash
# Builds the three parts, the stand-ins under stubs/ and the tests, then runs the tests.
#   ./build.sh          build and test
#   ./build.sh build    build only
set -euo pipefail
cd "$(dirname "$0")"
# The stand-in for the Windows DLLs; 001's project copies it (with its dll map) beside the library.
mkdir -p stubs/win32/bin
gcc -shared -fPIC -O2 -fvisibility=hidden -o stubs/win32/bin/libwin32stub.so stubs/win32/*.c -lgdiplus -lpthread -lX11
dotnet build stubs/Regasm/Regasm.csproj -c Release -nologo -v q
# RegAPI looks for the registration tool in the runtime's folder: put the stand-in there.
runtime_dir=$(dirname "$(readlink -f /usr/lib/mono/4.5/mscorlib.dll)")
cp stubs/Regasm/bin/Release/net48/Regasm.exe "$runtime_dir/Regasm.exe"
dotnet build tests/Tests.csproj -c Release -nologo -v q
[ "${1:-test}" = build ] && exit 0
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
cd tests/bin/Release/net48
status=0
xvfb-run -a mono "$runner" Tests.dll -noshadow -parallel none | tee /tmp/xunit-$$.log || status=$?
# The runner's summary, as a plain closing line.
sed -nE 's/.*Total: ([0-9]+), Errors: ([0-9]+), Failed: ([0-9]+), Skipped: ([0-9]+).*/\1 \2 \3 \4/p' /tmp/xunit-$$.log |
  awk '{t+=$1; e+=$2; f+=$3; s+=$4} END {print t-e-f-s " passed, " f+e " failed, " s " skipped"}'
exit $status
