#!/bin/sh
# Stands in for the script of the SSH process CreateHomematicRemoteProxy (nginx host of HomematicRemote):
# writes the proxy entry of a user (/hm_<username>/ -> the CCU at its virtual IP, basic auth) to
# state/proxies/<uniqueId>.conf beside this script and its password file <uniqueId>.htpasswd.
# Arguments: uniqueId username virtualIp password
set -eu
if [ $# -ne 4 ] || [ -z "$1" ] || [ -z "$2" ] || [ -z "$3" ]; then
    echo "usage: $0 uniqueId username virtualIp password" >&2
    exit 2
fi
dir="$(dirname "$0")/state/proxies"
mkdir -p "$dir"
printf '%s:%s\n' "$2" "$4" > "$dir/$1.htpasswd"
cat > "$dir/$1.conf" <<CONF
location /hm_$2/ {
    auth_basic "HomematicRemote";
    auth_basic_user_file $1.htpasswd;
    proxy_pass http://$3/;
}
CONF
echo "Proxy entry hm_$2 -> $3 written"
