#!/usr/bin/env bash
# Stand-ins: stops what stubs/start.sh started (the pids in .stubs/*.pid) and removes the pid files.
cd "$(dirname "$0")/.."
for f in .stubs/*.pid; do
    [ -f "$f" ] || continue
    pid=$(cat "$f")
    if kill "$pid" 2>/dev/null; then
        for _ in $(seq 1 20); do kill -0 "$pid" 2>/dev/null || break; sleep 0.25; done
        kill -0 "$pid" 2>/dev/null && kill -9 "$pid" 2>/dev/null
        echo "stopped $(basename "$f" .pid) (pid $pid)"
    fi
    rm -f "$f"
done
