#!/bin/sh
# HConnect VPN add-on: tests the VPN connection (placeholder for the add-on's own script)
ps | grep -q '[o]penvpn' && echo "VPN running" || echo "VPN not running"
