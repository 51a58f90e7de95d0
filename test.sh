#!/usr/bin/env bash
# Builds the solution and runs every test under Xvfb with Mono.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build JaltaLor.sln -nologo -v q
runner=$(ls -d "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
xvfb-run -a mono "$runner" tests/JaltaLor.Tests/bin/Debug/net48/JaltaLor.Tests.dll -noshadow -parallel none "$@"
