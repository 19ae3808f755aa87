#!/bin/sh
# HConnect VPN add-on: checks the account of the CCU at the cloud server (placeholder for the add-on's own script)
. "$(dirname "$0")/userguid.sh"
echo "Account: $USERGUID at $CLOUDSERVER"
