#!/usr/bin/python3
"""Stand-in for the company's mail server, which can't be reached from here.

An SMTP server on 127.0.0.1 (Debian's python3-aiosmtpd does the SMTP work) that offers STARTTLS with
a self-signed certificate, accepts the AUTH the API sends (the company's sign-in is not rebuilt: any
user name and password pass) and keeps each message, attachments included, in a Maildir folder.

Usage: smtp.py PORT MAILDIR CERTFILE KEYFILE
"""
import ssl
import sys
import threading

from aiosmtpd.controller import Controller
from aiosmtpd.handlers import Mailbox
from aiosmtpd.smtp import SMTP, AuthResult

port, maildir, certfile, keyfile = int(sys.argv[1]), sys.argv[2], sys.argv[3], sys.argv[4]

context = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
context.load_cert_chain(certfile, keyfile)
# Mono's TLS client offers only signature algorithms that OpenSSL 3 refuses at its default level.
context.set_ciphers("DEFAULT@SECLEVEL=0")

# The challan mail's HTML body is one line of some 2 KB; mail servers take such lines, aiosmtpd stops at 1001.
SMTP.line_length_limit = 65536

controller = Controller(Mailbox(maildir), hostname="127.0.0.1", port=port, tls_context=context,
                        authenticator=lambda server, session, envelope, mechanism, data: AuthResult(success=True))
controller.start()
print(f"mail server stand-in on 127.0.0.1:{port}, Maildir {maildir}", flush=True)
threading.Event().wait()
