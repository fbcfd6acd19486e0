#!/usr/bin/env bash
# Starts what the cmdlets talk to, as an installed product would have it running:
#   1. the registry values an installer sets (Mono keeps the registry in files under /etc/mono/registry),
#   2. the SQL Server stand-in (catalog databases as SQLite files),
#   3. the host process AdminStudioHost under Mono (WCF on net.tcp://localhost:8082/tcp/...),
#   4. the package feed stand-in (HTTP on a free port, the address in PackageFeedServiceUrl),
#   5. the service gateway stand-in (HTTP on the first free port from 14390, the port in gateway.port).
# All run in the background; pids and logs are in the run folder.
#   bash start.sh          start (a part that is already running is left as it is)
#   bash start.sh stop     stop them
# ADMINSTUDIO_RUN (run folder, default ~/.adminstudio), ADMINSTUDIO_SQL_PORT (default 14330),
# ADMINSTUDIO_FEED (the feed folder the feed stand-in serves, default <run folder>/feed) and
# ADMINSTUDIO_HOST_LOG (host log level, default INFO) change the defaults.
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$(pwd)
HOST_DIR="$ROOT/AdminStudioHost/bin/Debug"
SQL_DLL="$ROOT/stubs/SqlServer/bin/Debug/SqlServerStandIn.dll"
RUN_DIR="${ADMINSTUDIO_RUN:-$HOME/.adminstudio}"
SQL_PORT="${ADMINSTUDIO_SQL_PORT:-14330}"
FEED_EXE="$ROOT/stubs/PackageFeedService/bin/Debug/PackageFeedService.exe"
FEED_DIR="${ADMINSTUDIO_FEED:-$RUN_DIR/feed}"
HOST_PORT=8082
GATEWAY_EXE="$ROOT/stubs/WelrotecGateway/bin/Debug/WelrotecGateway.exe"

running() { [ -f "$1" ] && kill -0 "$(cat "$1")" 2>/dev/null; }

# Asks the kernel, not the port: a bare connection that sends no WCF preamble could upset Mono's
# net.tcp listener.
listening() { ss -Hltn "sport = :$1" 2>/dev/null | grep -q .; }

wait_for_port() { # port pidfile seconds
  for _ in $(seq "$3"); do
    listening "$1" && return 0
    running "$2" || return 1
    sleep 1
  done
  return 1
}

stop_one() { # name pidfile
  if running "$2"; then
    local pid; pid=$(cat "$2")
    kill -TERM "$pid" 2>/dev/null || true
    for _ in $(seq 10); do kill -0 "$pid" 2>/dev/null || break; sleep 1; done
    kill -KILL "$pid" 2>/dev/null || true
    echo "$1 stopped"
  fi
  rm -f "$2"
}

if [ "${1:-start}" = stop ]; then
  stop_one "gateway stand-in" "$RUN_DIR/gateway.pid"
  stop_one AdminStudioHost "$RUN_DIR/host.pid"
  stop_one "SQL Server stand-in" "$RUN_DIR/sql.pid"
  stop_one "package feed stand-in" "$RUN_DIR/feed.pid"
  exit 0
fi

for f in "$HOST_DIR/AdminStudioHost.exe" "$SQL_DLL" "$FEED_EXE" "$GATEWAY_EXE"; do
  [ -f "$f" ] || { echo "missing $f: build first (dotnet build AdminStudio.slnx)" >&2; exit 1; }
done
mkdir -p "$RUN_DIR/sql" "$HOST_DIR/Shared"

# The feed stand-in keeps its port while it runs; a new one takes the first free port from 14380.
if running "$RUN_DIR/feed.pid"; then
  FEED_PORT=$(cat "$RUN_DIR/feed.port")
else
  FEED_PORT=14380
  while listening "$FEED_PORT"; do FEED_PORT=$((FEED_PORT + 1)); done
fi

# 1. Registry values an installer writes: where the host program is (the client starts
#    AdminStudioHost.exe from "Product Location"), where its plug-ins are, the feed service, and the
#    shared folder whose "Shared AdminStudio.ini" holds the options.
REG_EXE="$RUN_DIR/setreg.exe"
if [ ! -f "$REG_EXE" ]; then
  cat > "$RUN_DIR/setreg.cs" <<'EOF'
// Sets HKLM string values: setreg.exe <key> <name> <value> [<key> <name> <value> ...]
using Microsoft.Win32;
static class SetRegistry
{
    static void Main(string[] args)
    {
        for (int i = 0; i + 2 < args.Length; i += 3)
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(args[i]))
                key.SetValue(args[i + 1], args[i + 2]);
    }
}
EOF
  mcs -nologo -out:"$REG_EXE" "$RUN_DIR/setreg.cs" >/dev/null
fi
mono "$REG_EXE" \
  'SOFTWARE\AdminStudio\ConflictSolver' 'Product Location' "$HOST_DIR" \
  'SOFTWARE\AdminStudio' 'Product Location' "$HOST_DIR" \
  'SOFTWARE\AdminStudio\PluginPriority' 'Plugin Directory' "$HOST_DIR/Plugins/" \
  'SOFTWARE\AdminStudio' 'PackageFeedServiceUrl' "http://127.0.0.1:$FEED_PORT/" \
  'SOFTWARE\AdminStudio' 'Shared Location' "$HOST_DIR/Shared"

# 2. The SQL Server stand-in.
if running "$RUN_DIR/sql.pid"; then
  echo "SQL Server stand-in already running (pid $(cat "$RUN_DIR/sql.pid"))"
else
  nohup dotnet "$SQL_DLL" "$SQL_PORT" "$RUN_DIR/sql" >"$RUN_DIR/sql.log" 2>&1 </dev/null &
  echo $! >"$RUN_DIR/sql.pid"
  wait_for_port "$SQL_PORT" "$RUN_DIR/sql.pid" 30 || { echo "the SQL Server stand-in did not start; see $RUN_DIR/sql.log" >&2; exit 1; }
  echo "SQL Server stand-in on 127.0.0.1,$SQL_PORT (pid $(cat "$RUN_DIR/sql.pid"), data in $RUN_DIR/sql)"
fi

# The vendor's service gateway stand-in, which a catalog's gateway connection (Set-ASFSGConnection)
# names; it keeps its port while it runs, a new one takes the first free port from 14390.
if running "$RUN_DIR/gateway.pid"; then
  echo "gateway stand-in already running on http://127.0.0.1:$(cat "$RUN_DIR/gateway.port")/ (pid $(cat "$RUN_DIR/gateway.pid"))"
else
  GATEWAY_PORT=14390
  while listening "$GATEWAY_PORT"; do GATEWAY_PORT=$((GATEWAY_PORT + 1)); done
  nohup mono "$GATEWAY_EXE" "$GATEWAY_PORT" >"$RUN_DIR/gateway.log" 2>&1 </dev/null &
  echo $! >"$RUN_DIR/gateway.pid"
  echo "$GATEWAY_PORT" >"$RUN_DIR/gateway.port"
  wait_for_port "$GATEWAY_PORT" "$RUN_DIR/gateway.pid" 30 || { echo "the gateway stand-in did not start; see $RUN_DIR/gateway.log" >&2; exit 1; }
  echo "gateway stand-in on http://127.0.0.1:$GATEWAY_PORT/ (pid $(cat "$RUN_DIR/gateway.pid"))"
fi

# 3. The host process, started from its own folder as the client would start it.
if running "$RUN_DIR/host.pid"; then
  echo "AdminStudioHost already running (pid $(cat "$RUN_DIR/host.pid"))"
elif listening "$HOST_PORT"; then
  echo "port $HOST_PORT is already served (an AdminStudioHost started elsewhere?); not starting another"
else
  # exec keeps one process, so the pid written is the host's own.
  (cd "$HOST_DIR" && MONO_IOMAP=all exec nohup mono AdminStudioHost.exe >"$RUN_DIR/host.log" 2>&1 </dev/null) &
  echo $! >"$RUN_DIR/host.pid"
  if ! wait_for_port "$HOST_PORT" "$RUN_DIR/host.pid" 60; then
    rm -f "$RUN_DIR/host.pid"
    echo "AdminStudioHost did not start; see $RUN_DIR/host.log" >&2
    tail -20 "$RUN_DIR/host.log" >&2
    exit 1
  fi
  echo "AdminStudioHost on net.tcp://localhost:$HOST_PORT/tcp/ (pid $(cat "$RUN_DIR/host.pid"), log $RUN_DIR/host.log)"
fi

# 4. The package feed stand-in, serving the files of the feed folder.
if running "$RUN_DIR/feed.pid"; then
  echo "package feed stand-in already running (pid $(cat "$RUN_DIR/feed.pid"))"
else
  mkdir -p "$FEED_DIR"
  nohup mono "$FEED_EXE" "$FEED_PORT" "$FEED_DIR" >"$RUN_DIR/feed.log" 2>&1 </dev/null &
  echo $! >"$RUN_DIR/feed.pid"
  echo "$FEED_PORT" >"$RUN_DIR/feed.port"
  wait_for_port "$FEED_PORT" "$RUN_DIR/feed.pid" 30 || { echo "the package feed stand-in did not start; see $RUN_DIR/feed.log" >&2; exit 1; }
  echo "package feed stand-in on http://127.0.0.1:$FEED_PORT/ (pid $(cat "$RUN_DIR/feed.pid"), feed folder $FEED_DIR)"
fi
