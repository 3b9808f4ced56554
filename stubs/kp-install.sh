#!/bin/sh
# Zastępstwo części instalatora Kancelarii Prawnej: zapisuje folder instalacji KP (InstallLocation)
# w rejestrze Mono (HKLM w folderze MONO_REGISTRY_PATH, domyślnie /etc/mono/registry)
# i kopiuje do niego zastępstwo klienta DMS, KPDMSClient.dll. Użycie: kp-install.sh FOLDER
set -e
mkdir -p "$1"
dir=$(cd "$1" && pwd)
key="${MONO_REGISTRY_PATH:-/etc/mono/registry}/LocalMachine/software/microsoft/windows/currentversion/uninstall/{8929cec5-c294-4b87-8a83-553ef056d554}"
mkdir -p "$key"
printf '<values>\n<value name="InstallLocation"\ntype="string">%s</value>\n</values>\n' "$dir" > "$key/values.xml"
cp "$(dirname "$0")/KPDMSClient.dll" "$dir/"
