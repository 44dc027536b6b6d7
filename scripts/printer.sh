#!/usr/bin/env bash
# Starts cupsd (unless it runs already) with a cups-pdf queue "PDF" as the default printer; a
# printed page lands as a PDF in ~/PDF. Prints the pid of a cupsd it started.
set -eu
if ! lpstat -r 2>/dev/null | grep -q "is running"; then
  cupsd -f >/dev/null 2>&1 &
  echo $!
  for _ in $(seq 50); do lpstat -r 2>/dev/null | grep -q "is running" && break; sleep 0.2; done
fi
lpstat -p PDF >/dev/null 2>&1 || lpadmin -p PDF -E -v cups-pdf:/ -m lsb/usr/cups-pdf/CUPS-PDF_noopt.ppd
lpadmin -d PDF
