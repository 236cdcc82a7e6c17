#!/bin/sh
# Stand-in for batch/CopyFile.cmd (cmd and robocopy), which don't exist here: copies the file $3
# of the folder $1 into the folder $2 and appends a line to the log file $4.
src=$(printf '%s' "$1" | tr '\\' /); dst=$(printf '%s' "$2" | tr '\\' /); log=$(printf '%s' "$4" | tr '\\' /)
if mkdir -p "$dst" && cp "$src/$3" "$dst"; then result=Copied; else result=Failed; fi
echo "$result file $src/$3 to $dst" >> "$log"
