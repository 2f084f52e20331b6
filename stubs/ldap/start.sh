#!/usr/bin/env bash
# Stand-in for: an Active Directory domain controller with Exchange recipients. Starts OpenLDAP's slapd on
# 127.0.0.1:PORT with the AD-like schema (ad.schema), the root DSE (rootdse.ldif) and the recipients (data.ldif)
# under DC=example,DC=com, readable anonymously. Idempotent: when the slapd of STATE_DIR already answers, it is
# left running. Prints "started PID" or "running PID". Given OWNER_PID, a slapd started here stops when that
# process ends (tests pass their own process id).
#   usage: stubs/ldap/start.sh PORT [STATE_DIR [OWNER_PID]]   (STATE_DIR defaults to /tmp/teltanor-slapd-PORT)
#   stop:  kill "$(cat STATE_DIR/slapd.pid)"
set -euo pipefail
port="${1:?usage: start.sh PORT [STATE_DIR [OWNER_PID]]}"
here="$(cd "$(dirname "$0")" && pwd)"
state="${2:-/tmp/teltanor-slapd-$port}"
owner="${3:-}"
slapd="$(command -v slapd || echo /usr/sbin/slapd)"
slapadd="$(command -v slapadd || echo /usr/sbin/slapadd)"
mkdir -p "$state"
exec 9>"$state/lock"
flock 9

answers() {
	ldapsearch -x -LLL -H "ldap://127.0.0.1:$port/" -b "DC=example,DC=com" -s base dn >/dev/null 2>&1
}

if [ -s "$state/slapd.pid" ] && kill -0 "$(cat "$state/slapd.pid")" 2>/dev/null && answers; then
	echo "running $(cat "$state/slapd.pid")"
	exit 0
fi

rm -rf "$state/db" "$state/slapd.pid"
mkdir -p "$state/db"
cat >"$state/slapd.conf" <<CONF
include /etc/ldap/schema/core.schema
include /etc/ldap/schema/cosine.schema
include /etc/ldap/schema/inetorgperson.schema
include $here/ad.schema
pidfile $state/slapd.pid
modulepath /usr/lib/ldap
moduleload back_mdb
rootDSE $here/rootdse.ldif
defaultsearchbase "DC=example,DC=com"
database mdb
suffix "DC=example,DC=com"
directory $state/db
access to * by * read
CONF
"$slapadd" -q -f "$state/slapd.conf" -l "$here/data.ldif"
"$slapd" -f "$state/slapd.conf" -h "ldap://127.0.0.1:$port/" 9>&- </dev/null >"$state/slapd.log" 2>&1
for _ in $(seq 100); do
	if answers; then
		pid="$(cat "$state/slapd.pid")"
		if [ -n "$owner" ]; then
			setsid bash -c "while kill -0 $owner 2>/dev/null; do sleep 1; done; kill $pid" </dev/null >/dev/null 2>&1 9>&- &
		fi
		echo "started $pid"
		exit 0
	fi
	sleep 0.1
done
echo "slapd did not answer on 127.0.0.1:$port" >&2
exit 1
