#!/bin/sh
# HConnect VPN add-on: OpenVPN start for the CCU2 platform (placeholder for the add-on's own platform files)
exec /usr/sbin/openvpn --config /usr/local/etc/config/addons/hconnectvpn/client.conf --daemon
