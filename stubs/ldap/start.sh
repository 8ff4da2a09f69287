#!/usr/bin/env bash
# Stand-in for Active Directory: starts OpenLDAP's slapd on 127.0.0.1:PORT (default 3389) with the schema
# and entries of this folder, in a fresh folder DIR (default /tmp/selsano-ldap). Stop it with
# kill $(cat DIR/slapd.pid). The product's settings then read: domain 127.0.0.1:PORT/dc=selsano,dc=example,
# user cn=admin,dc=selsano,dc=example, password secret.
set -eu
here=$(cd "$(dirname "$0")" && pwd)
port=${1:-3389}
dir=${2:-/tmp/selsano-ldap}
[ -f "$dir/slapd.pid" ] && kill "$(cat "$dir/slapd.pid")" 2>/dev/null && sleep 1
rm -rf "$dir" && mkdir -p "$dir/db"
sed -e "s|@DIR@|$dir|g" -e "s|@HERE@|$here|g" "$here/slapd.conf" > "$dir/slapd.conf"
/usr/sbin/slapadd -q -f "$dir/slapd.conf" -l "$here/directory.ldif"
/usr/sbin/slapd -f "$dir/slapd.conf" -h "ldap://127.0.0.1:$port/"
