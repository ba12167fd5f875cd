#!/usr/bin/env bash
# Builds the three parts, the stand-ins under stubs/ and the tests, then runs the tests.
#   ./build.sh          build and test
#   ./build.sh build    build only
set -euo pipefail
cd "$(dirname "$0")"
dotnet build stubs/Regasm/Regasm.csproj -c Release -nologo -v q
# RegAPI looks for the registration tool in the runtime's folder: put the stand-in there.
runtime_dir=$(dirname "$(readlink -f /usr/lib/mono/4.5/mscorlib.dll)")
cp stubs/Regasm/bin/Release/net48/Regasm.exe "$runtime_dir/Regasm.exe"
dotnet build tests/Tests.csproj -c Release -nologo -v q
[ "${1:-test}" = build ] && exit 0
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
cd tests/bin/Release/net48
xvfb-run -a mono "$runner" Tests.dll -noshadow
