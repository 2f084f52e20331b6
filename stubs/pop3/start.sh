#!/usr/bin/env bash
# Not a stand-in: starts Debian's dovecot-pop3d as the POP3 server the Exchange Connector (002, 018) downloads
# from, on 127.0.0.1:PORT, without TLS, with plain-text logins. Users and passwords are read from STATE_DIR/users
# (lines "name:{PLAIN}password", reread on change); each user's mail is the maildir STATE_DIR/mail/NAME, owned by
# the dovecot user (dovecot refuses root). Idempotent: a dovecot of STATE_DIR that already answers is left running.
# Prints "started PID" or "running PID".
#   usage:   stubs/pop3/start.sh PORT [STATE_DIR]      (STATE_DIR defaults to /tmp/teltanor-pop3-PORT)
#   deliver: doveadm -c STATE_DIR/dovecot.conf save -u NAME < message.eml
#   stop:    kill "$(cat STATE_DIR/run/master.pid)"
set -euo pipefail
port="${1:?usage: start.sh PORT [STATE_DIR]}"
state="${2:-/tmp/teltanor-pop3-$port}"
dovecot="$(command -v dovecot || echo /usr/sbin/dovecot)"
mkdir -p "$state/run" "$state/mail"
touch "$state/users"
if [ "$(id -u)" = 0 ]; then mailuser=dovecot; else mailuser="$(id -un)"; fi
chown "$mailuser:" "$state/mail"
exec 9>"$state/lock"
flock 9

answers() {
	exec 3<>"/dev/tcp/127.0.0.1/$port" 2>/dev/null || return 1
	local greeting
	read -r -t 5 greeting <&3 || true
	exec 3>&-
	[[ "$greeting" == +OK* ]]
}

if [ -s "$state/run/master.pid" ] && kill -0 "$(cat "$state/run/master.pid")" 2>/dev/null && answers; then
	echo "running $(cat "$state/run/master.pid")"
	exit 0
fi

cat >"$state/dovecot.conf" <<CONF
protocols = pop3
listen = 127.0.0.1
base_dir = $state/run
state_dir = $state/run
log_path = $state/dovecot.log
ssl = no
disable_plaintext_auth = no
auth_mechanisms = plain
first_valid_uid = 0
mail_location = maildir:$state/mail/%u
pop3_uidl_format = %08Xu%08Xv
passdb {
  driver = passwd-file
  args = scheme=PLAIN username_format=%u $state/users
}
userdb {
  driver = static
  args = uid=$(id -u "$mailuser") gid=$(id -g "$mailuser") home=$state/mail/%u allow_all_users=yes
}
service pop3-login {
  inet_listener pop3 {
    address = 127.0.0.1
    port = $port
  }
}
service imap-login {
  inet_listener imap {
    port = 0
  }
}
CONF

# detached from the caller's output, which would otherwise stay open while dovecot runs
"$dovecot" -c "$state/dovecot.conf" </dev/null >>"$state/dovecot.log" 2>&1
for _ in $(seq 1 50); do
	if answers; then
		echo "started $(cat "$state/run/master.pid")"
		exit 0
	fi
	sleep 0.1
done
echo "dovecot did not answer on 127.0.0.1:$port (see $state/dovecot.log)" >&2
exit 1
