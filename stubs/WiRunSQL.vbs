#!/bin/sh
# Stand-in for the Windows SDK script WiRunSQL.vbs (arguments: MSI, SQL): runs the SQL on the
# MSI with msitools' msibuild.
exec msibuild "$(printf '%s' "$1" | tr '\\' '/')" -q "$2"
