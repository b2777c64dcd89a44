#!/bin/sh
# Builds everything and runs the tests under Mono (WinForms under Xvfb), in a throwaway profile.
set -e
cd "$(dirname "$0")"
dotnet build CaptionRefAssist.slnx -nologo -v q
PACKAGES=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
HOME=$(mktemp -d) MONO_IOMAP=all xvfb-run -a mono "$PACKAGES/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/CaptionRefAssist.Tests/bin/Debug/net48/CaptionRefAssist.Tests.dll
