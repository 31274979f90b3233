#!/usr/bin/env bash
# Runs the example host with the stand-ins: sets up an installed product (base build
# 8.8.1234.5678), serves Update 1 of the update service stand-in's sample catalog over http on
# this machine, then the host checks, downloads and applies it.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
cd "$root"
work=$(mktemp -d)
export QUADARO_HOME=$work/home QUADARO_MSI_STATE=$work/msi/state.txt LANG=en_US.UTF-8 MONO_IOMAP=all
export MONO_CONFIG=$root/stubs/msi/bin/mono.config
mkdir -p "$QUADARO_HOME/PatchLogsFolder" "$QUADARO_HOME/CommonPatchingFolder" "$work/msi" "$work/files" "$work/data/Install"

make -s -C stubs/msi
make -s -C stubs/TSPatch
dotnet build -v q -nologo stubs/UpdateService
dotnet build -v q -nologo examples/ExampleHost

packages=stubs/msi/make-packages.sh
code=$(sed -n 's/.*"ProductCode" value="\([^"]*\)".*/\1/p' examples/ExampleHost/App.config)
bash $packages product "$work/product.msi" "$code" 8.8.1234.5678 "$work/data"
bash $packages register "$QUADARO_MSI_STATE" "$work/product.msi"
cp "$work/product.msi" "$work/data/Install/install.msi"
bash $packages patch "$work/files/QuadaRo88_Update1.msp" "$code" "{6B3C9F0A-1D2E-4F5A-8B7C-9D0E1F2A3B41}" \
    Sequence=8.8.1234.5679 VERSION=8.8.1234.5679 "DisplayName=QuadaRo 8.8 Update 1"

python3 -m http.server 8732 --bind 127.0.0.1 --directory "$work" >/dev/null 2>&1 &
web=$!
mono stubs/UpdateService/bin/Debug/net48/UpdateService.exe > "$work/service.log" &
service=$!
trap 'kill $web $service' EXIT
sleep 3

mono examples/ExampleHost/bin/Debug/net48/ExampleHost.exe 1 user
# PatchInstaller.exe runs on its own after the host has ended.
for _ in $(seq 60); do grep -q '^patch' "$QUADARO_MSI_STATE" && break; sleep 0.5; done
echo "Installed patches:"
grep '^patch' "$QUADARO_MSI_STATE"
