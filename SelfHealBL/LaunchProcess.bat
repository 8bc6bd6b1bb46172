@echo off
rem Starts the program its first argument names, with the other arguments, from the current
rem folder, and returns at once: MiteVelSelfUpdate starts "MiteVelUpdate.exe" /s+<region> or
rem /manual+<region> through it.
start "" %*
