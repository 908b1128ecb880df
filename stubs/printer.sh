#!/usr/bin/env bash
# Stand-in for a printer: starts Debian's CUPS daemon with a cups-pdf queue named PDF as the
# default printer, so the program's print path (System.Drawing.Printing on Mono -> libcups) really
# prints, into a PDF file under $HOME/PDF. Usage: bash stubs/printer.sh start
set -u
[ "${1:-}" = start ] || { echo "usage: $0 start"; exit 2; }
pgrep -x cupsd >/dev/null || /usr/sbin/cupsd
for i in $(seq 1 50); do lpstat -r 2>/dev/null | grep -q "is running" && break; sleep 0.2; done
if ! lpstat -p PDF >/dev/null 2>&1; then
  lpadmin -p PDF -E -v cups-pdf:/ -m lsb/usr/cups-pdf/CUPS-PDF_opt.ppd 2>/dev/null ||
    lpadmin -p PDF -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd
fi
lpadmin -d PDF
cupsenable PDF 2>/dev/null; cupsaccept PDF 2>/dev/null
lpstat -d
