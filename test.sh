#!/usr/bin/env bash
# Installs what is missing (Mono, Xvfb), builds everything and runs all tests under Mono and Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
need=()
command -v mono >/dev/null 2>&1 || need+=(mono-complete)
command -v xvfb-run >/dev/null 2>&1 || need+=(xvfb xauth)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi
dotnet build SolsaRio.slnx -c Release -nologo -v q
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
export MONO_IOMAP=all
# A zone east of UTC, where a local midnight is another day in UTC, so the tests see date conversions.
export TZ=Asia/Tokyo
timeout 3000 xvfb-run -a mono "$runner" tests/bin/Release/net48/Tests.dll -noshadow -parallel none
