#!/bin/sh
# HConnect VPN add-on: collects the state of the VPN connection for support (placeholder for the add-on's own script)
ps | grep '[o]penvpn'
