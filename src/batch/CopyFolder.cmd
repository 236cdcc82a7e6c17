@echo off
rem Copies a folder of a shadow copy with all its subfolders.
rem %1 source folder, %2 target folder, %3 log file, each quoted.
set "SRC=%~1"
rem A trailing backslash would escape the closing quote for robocopy.
if "%SRC:~-1%"=="\" set "SRC=%SRC%."
robocopy "%SRC%" "%~2" /E /LOG+:"%~3"
