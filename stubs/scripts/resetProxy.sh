#!/bin/sh
# Stands in for the script of the SSH process ResetProxy (nginx host of HomematicRemote):
# sets a new password for the existing proxy entry state/proxies/<confUsername>.conf beside this script.
# Arguments: confUsername username password
set -eu
if [ $# -ne 3 ] || [ -z "$1" ] || [ -z "$2" ]; then
    echo "usage: $0 confUsername username password" >&2
    exit 2
fi
entry="$(dirname "$0")/state/proxies/$1"
if [ ! -f "$entry.conf" ]; then
    echo "No proxy entry hm_$2" >&2
    exit 1
fi
printf '%s:%s\n' "$2" "$3" > "$entry.htpasswd"
echo "Proxy entry hm_$2 reset"
