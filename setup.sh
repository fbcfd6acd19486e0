#!/usr/bin/env bash
# Installs what a fresh Debian machine lacks to build, test and run the project.
set -euo pipefail
need=()
command -v mono >/dev/null || need+=(mono-complete)
command -v msibuild >/dev/null || need+=(msitools)
command -v 7z >/dev/null || need+=(p7zip-full)
command -v gcc >/dev/null || need+=(gcc)
command -v osslsigncode >/dev/null || need+=(osslsigncode)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi
[ -x /opt/pwsh/pwsh ] || dotnet tool install --tool-path /opt/pwsh PowerShell --version 7.6.10 >/dev/null
# The App-V sequencer's PowerShell module (a Windows program) has a stand-in, installed where pwsh
# finds every user's modules.
install -D -m 644 "$(dirname "$0")/stubs/AppV/AppvPkgConverter/AppvPkgConverter.psm1" /usr/local/share/powershell/Modules/AppvPkgConverter/AppvPkgConverter.psm1
# The Windows SDK's signtool has a stand-in (it signs through osslsigncode). The signing service
# looks for C:\Program Files (x86)\Windows Kits\10\bin\x64\signtool.exe, which on Linux is one name in
# the current folder: the stand-in is linked under it in the repository root, where pwsh is started.
sdk='C:\Program Files (x86)\Windows Kits\10\bin'
mkdir -p "$(dirname "$0")/$sdk"
ln -sfn "$(cd "$(dirname "$0")" && pwd)/stubs/Windows/SignTool/signtool" "$(dirname "$0")/$sdk\\x64\\signtool.exe"
