#!/usr/bin/python3
# Stand-in for: the Exchange server's SMTP service that the Exchange Connector (002, 018) relays downloaded mail
# to, and that its administrator notices are sent through. Listens on 127.0.0.1:PORT (Debian python3-aiosmtpd),
# accepts every sender, and every recipient unless DOMAINS (comma-separated) is given: then, like an Exchange server
# that does not relay, it refuses recipients outside those domains with "550 5.7.1 Unable to relay". Each message
# is stored as OUTDIR/NNNN.eml: two lines "X-Envelope-From: <sender>" and "X-Envelope-To: <rcpt>, <rcpt>" followed
# by the message data as received.
#   usage: /usr/bin/python3 stubs/smtp/smtpsink.py PORT OUTDIR [DOMAINS]   (runs until killed; prints "listening")
import os
import sys
import threading

from aiosmtpd.controller import Controller


class Sink:
    def __init__(self, outdir, domains):
        self.outdir = outdir
        self.domains = domains
        self.lock = threading.Lock()

    async def handle_RCPT(self, server, session, envelope, address, rcpt_options):
        if self.domains and address.rpartition('@')[2].lower() not in self.domains:
            return '550 5.7.1 Unable to relay'
        envelope.rcpt_tos.append(address)
        return '250 OK'

    async def handle_DATA(self, server, session, envelope):
        with self.lock:
            number = len([n for n in os.listdir(self.outdir) if n.endswith('.eml')]) + 1
            path = os.path.join(self.outdir, '%04d.eml' % number)
            with open(path + '.part', 'wb') as f:
                f.write(b'X-Envelope-From: ' + envelope.mail_from.encode() + b'\r\n')
                f.write(b'X-Envelope-To: ' + ', '.join(envelope.rcpt_tos).encode() + b'\r\n')
                f.write(envelope.original_content)
            os.replace(path + '.part', path)
        return '250 OK queued as %04d' % number


def main():
    port, outdir = int(sys.argv[1]), sys.argv[2]
    domains = [d.strip().lower() for d in sys.argv[3].split(',')] if len(sys.argv) > 3 else []
    os.makedirs(outdir, exist_ok=True)
    controller = Controller(Sink(outdir, domains), hostname='127.0.0.1', port=port)
    controller.start()
    print('listening', flush=True)
    threading.Event().wait()


if __name__ == '__main__':
    main()
