#!/usr/bin/env bash
# Builds the solution and runs every test under Mono and Xvfb.
# Needs the services of services.sh running. Ends with the line "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")/.."
dotnet build Starter.slnx -nologo -v q -clp:ErrorsOnly || exit 1
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
xvfb-run -a mono "$runner" tests/Starter.Tests/bin/Starter.Tests.dll -noshadow -parallel none -nologo | tee out/test-output.txt
line=$(grep -E "Total: [0-9]+" out/test-output.txt | tail -1)
total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<< "$line")
failed=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<< "$line")
errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<< "$line")
skipped=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<< "$line")
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed"
[[ -n "$line" && "$failed" == 0 && "$errors" == 0 ]]
