#!/bin/sh
# Plain stand-in for the installer's updater program (InstallerDemoUpdater.exe), which is not this
# project's: it prints the arguments it was started with.
echo "InstallerDemoUpdater started with: $*"
