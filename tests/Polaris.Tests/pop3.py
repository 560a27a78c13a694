#!/usr/bin/env python3
"""Small POP3 server (RFC 1939: USER, PASS, STAT, LIST, RETR, DELE, NOOP, RSET, QUIT) for the tests: one mailbox,
one file per message in DIR; DELE marks, QUIT removes the files. Run: python3 pop3.py PORT DIR USER PASSWORD."""
import os, socketserver, sys

PORT, DOSSIER, USER, PASSWORD = int(sys.argv[1]), sys.argv[2], sys.argv[3], sys.argv[4]


class Pop3(socketserver.StreamRequestHandler):
    def dire(self, ligne):
        self.wfile.write((ligne + "\r\n").encode("utf-8"))

    def handle(self):
        self.dire("+OK POP3 test")
        user, msgs, effaces = None, None, set()
        for brute in self.rfile:
            mots = brute.decode("utf-8").strip().split(" ", 1)
            cmd, arg = mots[0].upper(), (mots[1] if len(mots) > 1 else "")
            if cmd == "QUIT":
                for n in effaces:
                    os.remove(msgs[n - 1])
                return self.dire("+OK bye")
            if cmd == "USER":
                user = arg
                self.dire("+OK")
            elif cmd == "PASS":
                if user != USER or arg != PASSWORD:
                    self.dire("-ERR authentication failed")
                else:
                    msgs = sorted(os.path.join(DOSSIER, f) for f in os.listdir(DOSSIER))
                    self.dire("+OK %d messages" % len(msgs))
            elif msgs is None:
                self.dire("-ERR not authenticated")
            elif cmd in ("STAT", "LIST"):
                vus = [(i + 1, os.path.getsize(m)) for i, m in enumerate(msgs) if i + 1 not in effaces]
                if cmd == "STAT":
                    self.dire("+OK %d %d" % (len(vus), sum(t for _, t in vus)))
                else:
                    self.dire("+OK")
                    for n, t in vus:
                        self.dire("%d %d" % (n, t))
                    self.dire(".")
            elif cmd in ("RETR", "DELE") and arg.isdigit() and 0 < int(arg) <= len(msgs) and int(arg) not in effaces:
                if cmd == "DELE":
                    effaces.add(int(arg))
                    self.dire("+OK")
                else:
                    self.dire("+OK")
                    with open(msgs[int(arg) - 1], encoding="utf-8") as f:
                        for l in f.read().splitlines():
                            self.dire("." + l if l.startswith(".") else l)
                    self.dire(".")
            elif cmd in ("NOOP", "RSET"):
                effaces = set() if cmd == "RSET" else effaces
                self.dire("+OK")
            else:
                self.dire("-ERR")


socketserver.ThreadingTCPServer.allow_reuse_address = True
socketserver.ThreadingTCPServer(("127.0.0.1", PORT), Pop3).serve_forever()
