#!/bin/sh
# Stands in for the script of the SSH process RevokeClient (easy-rsa on the OpenVPN host):
# revokes the client certificate of a user by adding the user to the revocation list state/openvpn/revoked.txt
# beside this script; a client that is revoked already fails.
# Arguments: username
set -eu
if [ $# -ne 1 ] || [ -z "$1" ]; then
    echo "usage: $0 username" >&2
    exit 2
fi
dir="$(dirname "$0")/state/openvpn"
mkdir -p "$dir"
touch "$dir/revoked.txt"
if grep -qxF -- "$1" "$dir/revoked.txt"; then
    echo "Client $1 is revoked already" >&2
    exit 1
fi
echo "$1" >> "$dir/revoked.txt"
echo "Client $1 revoked"
