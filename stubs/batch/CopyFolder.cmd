#!/bin/sh
# Stand-in for batch/CopyFolder.cmd (cmd and robocopy /E), which don't exist here: copies the
# folder $1 with everything under it into the folder $2 and appends a line to the log file $3.
src=$(printf '%s' "$1" | tr '\\' /); dst=$(printf '%s' "$2" | tr '\\' /); log=$(printf '%s' "$3" | tr '\\' /)
if mkdir -p "$dst" && cp -R "$src/." "$dst"; then result=Copied; else result=Failed; fi
echo "$result folder $src to $dst" >> "$log"
