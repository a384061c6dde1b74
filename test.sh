#!/bin/bash
# Builds the library, the programs and the tests, and runs every test under Mono with a display.
set -euo pipefail
cd "$(dirname "$0")"
xvfb-run -a dotnet test tests/SpaceTime.Tests.csproj "$@"
