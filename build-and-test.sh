#!/bin/bash
# Builds every part, the start and the tests, then runs all tests under Mono and Xvfb.
set -e
cd "$(dirname "$0")"
dotnet build TorbeTec.Win/TorbeTec.Win.csproj -nologo -v q
dotnet build tests/Tests.csproj -nologo -v q
dotnet build examples/CreditorBalances/CreditorBalances.csproj -nologo -v q
RUNNER="$(find "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48" -name xunit.console.exe | head -1)"
xvfb-run -a mono "$RUNNER" tests/bin/Debug/net48/Tests.dll -parallel none -noshadow
