#!/usr/bin/env bash
# Starts the program with its stand-ins on loopback: the service, the desktop application and the
# Outlook host with the add-in loaded by its ProgId. The host reads commands from standard input.
set -euo pipefail
cd "$(dirname "$0")"
stubs/user32/build.sh
dotnet build Security.sln -nologo -v q >&2
export MONO_IOMAP=all
free_port() { python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1",0)); print(s.getsockname()[1])'; }
SERVICE="http://127.0.0.1:$(free_port)/"
DESKTOP="http://127.0.0.1:$(free_port)/"
ADDRESS="${FENNEDOR_ADDRESS:-me@example.org}"
PASSWORD="${FENNEDOR_PASSWORD:-secret-password}"
DATA="${XDG_CONFIG_HOME:-$HOME/.config}/FENNEDOR Outlook Addin"
SPOOL="${FENNEDOR_SPOOL:-$PWD/.spool}"
mkdir -p "$DATA" "$SPOOL"

mono stubs/FennedorServer/bin/Debug/net48/FennedorServer.exe "$SERVICE" >&2 &
pids=$!
trap 'kill $pids 2>/dev/null || true' EXIT
sleep 1
mono stubs/FennedorDesktop/bin/Debug/net48/FennedorDesktop.exe "$DESKTOP" "$SERVICE" "$ADDRESS" "$PASSWORD" >&2 &
pids="$pids $!"
sleep 1

# The add-in's settings point at the stand-ins.
python3 - "$DATA/settings.json" "$SERVICE" "$DESKTOP" "$PWD/stubs/FennedorDesktop/bin/Debug/net48/FennedorDesktop.exe" <<'PY'
import json, os, sys
path, service, desktop, program = sys.argv[1:]
settings = json.load(open(path)) if os.path.exists(path) and os.path.getsize(path) else {}
settings.update(ServiceUrl=service, DesktopApiUrl=desktop, DesktopApplicationPath=program)
json.dump(settings, open(path, "w"), indent=2)
PY

host=(mono stubs/Outlook/Host/bin/Debug/net48/Outlook.exe --spool "$SPOOL" --address "$ADDRESS" --name "Me"
      CybeFen/bin/Debug/net48/CybeFen.dll CybeFen.AddinModule)
if [ -z "${DISPLAY:-}" ]; then xvfb-run -a "${host[@]}"; else "${host[@]}"; fi
