@echo off
rem Copies one file of a shadow copy.
rem %1 source folder, %2 target folder, %3 file name, %4 log file, each quoted.
set "SRC=%~1"
rem A trailing backslash would escape the closing quote for robocopy.
if "%SRC:~-1%"=="\" set "SRC=%SRC%."
robocopy "%SRC%" "%~2" "%~3" /LOG+:"%~4"
