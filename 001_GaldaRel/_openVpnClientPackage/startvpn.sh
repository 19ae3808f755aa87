#!/bin/sh
# HConnect VPN add-on: starts the VPN connection of the CCU (placeholder for the add-on's own script)
ADDON_DIR=/usr/local/etc/config/addons/hconnectvpn
exec /usr/sbin/openvpn --config "$ADDON_DIR/client.conf" --daemon
