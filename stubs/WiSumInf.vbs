#!/bin/sh
# Stand-in for the Windows SDK script WiSumInf.vbs (arguments: MSI, then N=value pairs): sets
# summary-information properties with msitools. Only 9, the revision number, is handled.
# msibuild -s writes title, author, template and revision together, so the others are kept.
msi=$(printf '%s' "$1" | tr '\\' '/')
shift
info=$(msiinfo suminfo "$msi") || exit $?
field() { printf '%s\n' "$info" | sed -n "s/^$1: //p"; }
uuid=$(field 'Revision number (UUID)')
for prop; do
    case "$prop" in
        9=*) uuid=${prop#9=} ;;
        *) echo "WiSumInf.vbs stand-in: property ${prop%%=*} is not handled" >&2; exit 1 ;;
    esac
done
exec msibuild "$msi" -s "$(field Title)" "$(field Author)" "$(field Template)" "$uuid"
