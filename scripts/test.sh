#!/usr/bin/env bash
# The one test command: setup, build, test.
set -e
cd "$(dirname "$0")/.."
scripts/setup.sh
dotnet build TimeCheck.sln
dotnet test TimeCheck.sln --no-build
