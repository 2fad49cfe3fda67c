#!/usr/bin/env bash
# Runs a command inside an isolated network + mount namespace for tests with stand-in
# gateways: the host name resolves to 10.77.0.1 (veth gw0), the stand-ins listen on 10.77.0.2
# and 10.77.0.3 (veth gw1). Needs root (or unprivileged user namespaces) and iproute2.
# Usage: bash stubs/netns.sh CMD ARGS...
set -e

if [ "$#" -eq 0 ]; then
    echo "usage: $0 CMD ARGS..." >&2
    exit 2
fi

if ! command -v ip >/dev/null 2>&1; then
    echo "$0: the 'ip' command is missing (install the package iproute2)" >&2
    exit 127
fi

dir="$(mktemp -d)"
trap 'rm -rf "$dir"' EXIT

set +e
unshare --net --mount bash -c '
  set -e
  dir="$1"; shift
  printf "127.0.0.1 localhost\n10.77.0.1 %s\n" "$(hostname)" > "$dir/hosts"
  mount --bind "$dir/hosts" /etc/hosts
  ip link set lo up
  ip link add gw0 type veth peer name gw1
  ip addr add 10.77.0.1/24 dev gw0
  ip addr add 10.77.0.2/24 dev gw1
  ip addr add 10.77.0.3/24 dev gw1
  ip link set gw0 up
  ip link set gw1 up
  exec "$@"' _ "$dir" "$@"
status=$?
set -e
exit "$status"
