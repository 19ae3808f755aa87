#!/bin/sh
# Stands in for the script of the SSH process RemoveProxy (nginx host of HomematicRemote):
# removes the proxy entry state/proxies/<confUsername>.conf beside this script and its password file.
# Arguments: username confUsername
set -eu
if [ $# -ne 2 ] || [ -z "$1" ] || [ -z "$2" ]; then
    echo "usage: $0 username confUsername" >&2
    exit 2
fi
entry="$(dirname "$0")/state/proxies/$2"
if [ ! -f "$entry.conf" ]; then
    echo "No proxy entry hm_$1" >&2
    exit 1
fi
rm -f "$entry.conf" "$entry.htpasswd"
echo "Proxy entry hm_$1 removed"
