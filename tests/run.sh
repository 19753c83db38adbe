#!/usr/bin/env bash
# Builds the program and runs it as a user would, on files made in a temp folder.
# Prints "N passed, N failed" last; exits non-zero on a failure.
set -m
cd "$(dirname "$0")/.."
SHARED='/usr/share/Sample Vendor\Complete FTP'
[ -e "$SHARED" ] && { echo "$SHARED exists: move it away before testing"; exit 1; }
dotnet build src -c Release -nologo -v q && dotnet build src -c Debug -nologo -v q || exit 1
bin="$PWD/src/bin/Release/net10.0"; dll="$bin/FtpServer.Console.dll"; debugdll="$PWD/src/bin/Debug/net10.0/FtpServer.Console.dll"
T=$(mktemp -d)
trap 'kill -9 %% 2>/dev/null; rm -rf "$T" "$SHARED"' EXIT
port=$(python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
mkdir "$T/www" "$T/empty"; echo hello > "$T/www/a.txt"; echo world > "$T/www/b.txt"
printf 'port=%s\nroot=www\n' $port > "$T/c.sdf"
printf 'port=%s\nroot=%s\n' $port "$T/www" > "$T/abs.sdf"
pass=0; fail=0

ok() { if "${@:2}"; then pass=$((pass+1)); echo "ok: $1"; else fail=$((fail+1)); echo "FAIL: $1"; sed 's/^/  | /' "$T/out"; fi; stop; }
has() { grep -qF -- "$1" "$T/out"; }
count() { [ "$(grep -cF -- "$1" "$T/out")" = "$2" ]; }
gone() { [ -z "$(jobs -pr)" ]; }
until_ok() { for i in $(seq 100); do "$@" && return 0; sleep 0.2; done; return 1; }
# start DIR ARGS...: the program in the background, in DIR
start() { (cd "$1" && exec dotnet "$dll" "${@:2}") > "$T/out" 2>&1 & }
# run DIR ARGS...: the program in the foreground; gives its exit code
run() { (cd "$1" && exec timeout 60 dotnet "$dll" "${@:2}") > "$T/out" 2>&1; }
stop() { kill -INT %% 2>/dev/null; until_ok gone || kill -9 %% 2>/dev/null; wait; } 2>/dev/null
serves() { until_ok has "Serving" && curl -s -m 5 "ftp://127.0.0.1:$port/" > "$T/list" && grep -q a.txt "$T/list" && grep -q b.txt "$T/list"; }

serve_and_stop() {
	start "$T" c.sdf; serves && [ "$(curl -s -m 5 "ftp://127.0.0.1:$port/a.txt")" = hello ] || return 1
	kill -INT %%; until_ok has "Stopped serving $T/www on port $port"
}

config_lookup() {
	cp "$T/c.sdf" "$T/config.sdf"; start "$T"; serves || return 1; stop; rm "$T/config.sdf"
	cp -r "$bin" "$T/bin"; sed -i "s|<value>Default</value>|<value>$T/c.sdf</value>|" "$T/bin/FtpServer.Console.dll.config"
	dll="$T/bin/FtpServer.Console.dll" start "$T/empty"; serves && has "ConfigPath = $T/c.sdf" || return 1; stop
	mkdir -p "$SHARED"; cp "$T/abs.sdf" "$SHARED/config.sdf"; start "$T/empty"; serves || return 1; stop; rm -rf "$SHARED"
	run "$T/empty"; [ $? = 1 ] && has "Cannot find config file." || return 1
	run "$T/empty" missing.sdf; [ $? = 1 ] && has "Error while starting server"
}

log_config() {
	mkdir -p "$SHARED"
	echo '<log4net><appender name="A" type="log4net.Appender.ConsoleAppender"><layout type="log4net.Layout.PatternLayout" value="OWN %property{tag}: %message%newline" /></appender><root><level value="INFO" /><appender-ref ref="A" /></root></log4net>' > "$SHARED/Logs\LogConfig.xml"
	run "$T"; rm -rf "$SHARED"; has "OWN Console: ConfigPath = Default"
}

debug_console() {
	mkfifo "$T/keys"
	(cd "$T" && exec script -qfec "dotnet '$debugdll' c.sdf" /dev/null) < "$T/keys" > "$T/out" 2>&1 &
	exec 3> "$T/keys"
	until_ok has "Q=quit" || return 1
	printf 1 >&3; until_ok has "Stopped server" && ! curl -s -m 5 "ftp://127.0.0.1:$port/" > /dev/null || return 1
	printf 1 >&3; until_ok has "Started server" && serves || return 1
	printf 2 >&3; until_ok has "No such server: 2" || return 1
	printf 1 >&3; until_ok count "Stopped server" 2 || return 1
	printf q >&3; until_ok gone; wait %%; [ $? = 0 ] && has "Quitting..."
}

ok "serve and stop" serve_and_stop
ok "config lookup" config_lookup
ok "log config" log_config
ok "debug console" debug_console
echo "$pass passed, $fail failed"
[ $fail = 0 ]
