#!/usr/bin/env bash
# The start command: runs TELNOTRO against the stand-in site, with HOME at a scratch folder that it prints.
# No argument installs; a bbclient:// link plays.
[ -n "$DISPLAY" ] || exec xvfb-run -a bash "$0" "$@"
. "$(dirname "$0")/env.sh"
H=${TMPDIR:-/tmp}/telnotro-home
mkdir -p "$H" && trust "$H" && echo "HOME for TELNOTRO: $H" >&2
HOME=$H mono "$EXE" "$@"
