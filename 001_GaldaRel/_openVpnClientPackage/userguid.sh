#!/bin/sh
# HConnect VPN add-on: the user GUID and the cloud server of this CCU (substituted by the gateway)
USERGUID="SET_USERGUID"
CLOUDSERVER="SET_CLOUDSERVER"
