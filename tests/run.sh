#!/usr/bin/env bash
# The tests: both jobs of src/Program.cs against the stand-in site, each in a scratch HOME, under Xvfb.
[ -n "$DISPLAY" ] || exec xvfb-run -a bash "$0" "$@"
. "$(dirname "$0")/../stubs/env.sh"
passed=0 failed=0
check() { if eval "$2"; then passed=$((passed + 1)); echo "ok: $1"; else failed=$((failed + 1)); echo "FAILED: $1"; fi; }
home() { local h; h=$(mktemp -d); trust "$h"; echo "$h"; }
app() { echo "$1/.local/share/TELNOTRO/Client"; }
key() { echo "$1/.mono/registry/CurrentUser/software/classes/bbclient"; }
tlnt() { HOME=$1 timeout 60 mono "$EXE" "${@:2}"; }
# waits for a message box and clicks its button named $1
answer() { local b; b=$(timeout 30 xdotool search --sync --name "^$1\$" | head -1); [ -n "$b" ] && xdotool mousemove --window "$b" 5 5 click 1; }
launched() { for _ in $(seq 50); do grep -qx -- -- "$(app "$1")/launches.txt" 2>/dev/null && return; sleep 0.2; done; return 1; }

A=$(home)
tlnt "$A"
check install '[ $? = 0 ] && [ -f "$(app $A)/CarbonPlayerBeta.exe" ] && grep -q "name=\"URL Protocol\"" "$(key $A)/values.xml" &&
  grep -qF "&quot;$EXE&quot; &quot;%1&quot;" "$(key $A)/shell/open/command/values.xml"'

tlnt "$A" 'bbclient://play?place=1818&ticket=ab"c\d%2F&x=1'
D=https://$TELNOTRO_DOM
check play 'launched $A && diff <(printf "%s\n" -a $D/Login/Negotiate.ashx -j "$D/game/PlaceLauncher.ashx?placeid=1818&ticket=abcd%2F&2020=true" -t abcd%2F --) "$(app $A)/launches.txt"'

tlnt "$A" 'bbclient://play?ticket=abc' & answer OK; r=$?; wait $!
check 'play with no place' '[ $? = 0 ] && [ $r = 0 ] && [ $(wc -l < "$(app $A)/launches.txt") = 7 ]'

B=$(home)
tlnt "$B" 'bbclient://play?place=7&ticket=t' & answer Yes; r=$?; wait $!
check 'play with no client' '[ $r = 0 ] && launched $B && grep -qx -- "-t" "$(app $B)/launches.txt"'

C=$(home)
HOME=$C TELNOTRO_DOM=localhost:1 timeout 60 mono "$EXE" & answer OK; r=$?; sleep 1; kill $!; wait $!
check 'install with the site unreachable' '[ $r = 0 ] && [ ! -e "$(app $C)" ] && [ ! -e "$(key $C)" ]'

echo "$passed passed, $failed failed"
[ $failed = 0 ]
