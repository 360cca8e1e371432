#!/usr/bin/env bash
# Builds the solution and runs the tests under Mono (Windows Forms under Xvfb).
set -euo pipefail
cd "$(dirname "$0")"
stubs/user32/build.sh
dotnet build Security.sln -c Debug -nologo -v q
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
export MONO_IOMAP=all
# The add-in keeps its settings and log under the user's application data; the tests get a folder of their own.
export XDG_CONFIG_HOME="$(mktemp -d)"
xvfb-run -a mono "$runner" tests/Security.Tests/bin/Debug/net48/Security.Tests.dll -parallel none -noshadow "$@"
