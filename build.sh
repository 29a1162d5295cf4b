#!/usr/bin/env bash
# Builds both parts, the native stand-in (stubs/), the tests and the example, then runs the tests
# one at a time under Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/Dialann.Tests.csproj
dotnet build example/Example.csproj
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net452/xunit.console.exe"
xvfb-run -a mono --debug "$runner" tests/bin/Debug/net48/Dialann.Tests.dll -parallel none -noshadow | tee /tmp/dialann-tests.out
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\).*/\1 \2 \3/p' /tmp/dialann-tests.out | while read -r total errors failed; do
    echo "$((total - errors - failed)) passed, $((errors + failed)) failed"
done
