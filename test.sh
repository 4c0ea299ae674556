#!/bin/sh
# Builds the project and runs the tests under Mono; the tests start the stand-ins they need.
cd "$(dirname "$0")"
. stubs/setup.sh
rm -rf run/registry
mono "$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
	tests/bin/Debug/net48/Velmetor.Tests.dll -noshadow -parallel none
