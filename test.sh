#!/usr/bin/env bash
# Builds everything (stand-ins, library, plug-in, example, tests) and runs the tests under Mono.
set -eo pipefail
cd "$(dirname "$0")"
dotnet build tests/Tests.csproj -v q -nologo -clp:NoSummary
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
mono "${packages%/}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/Tests.dll -noshadow "$@"
