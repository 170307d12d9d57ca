#!/usr/bin/env bash
# Installs the Debian packages that Starter needs here: Mono (WinForms, Web API self-host), Xvfb,
# PostgreSQL (Uniplus), an SMTP server (aiosmtpd) and CUPS with a PDF printer.
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive
apt-get update -qq
apt-get install -y -qq mono-complete libgdiplus xvfb xauth libmono-system-web-http-selfhost4.0-cil \
  postgresql python3-aiosmtpd cups printer-driver-cups-pdf poppler-utils > /dev/null
