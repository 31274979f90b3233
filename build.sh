#!/usr/bin/env bash
# Builds the stand-ins, the component, the Update Manager program and the example host, then runs
# the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
make -s -C stubs/msi
make -s -C stubs/TSPatch
export MONO_CONFIG="$PWD/stubs/msi/bin/mono.config" MONO_IOMAP=all
dotnet build -nologo UpdateViewer
dotnet build -nologo examples/ExampleHost
dotnet test -nologo tests/QuadaRo.Update.Tests
