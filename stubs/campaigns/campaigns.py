#!/usr/bin/env python3
"""Stand-in for the Zalvaren campaigns REST API that 004 Zalvaren.PolarisMailing.CampaignsClient calls
(UMessageSMS: POST {BaseUrl}campaigns?start=true|false, JSON CampaignModification, header X-Api-Key).
Accounts are keyed by the X-Api-Key ("customer/sha1-hex"); each keeps its campaigns and its credit in memory.
Credit starts at 0: only a test's own call to POST /test/credit {"key", "credit"} sets it. Starting an SMS
campaign costs one credit per valid number and per 160-character part; invalid numbers are listed, not charged.
GET /campaigns lists the account's campaigns.
Run: python3 campaigns.py --port 8092; point CampaignsClient.BaseUrl (RepDaemon setting CampaignsUrl) at it."""
import argparse, json, math, re, threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

COMPTES = {}
VERROU = threading.Lock()
TYPES = ("PremiumSMS", "LowcostSMS", "MMS", "Mail")


def compte(cle):
    return COMPTES.setdefault(cle, {"credit": 0, "campagnes": []})


def creer(c, m, demarrer):
    if m.get("CampaignType") not in TYPES:
        raise ValueError("Type de campagne inconnu : %s" % m.get("CampaignType"))
    lignes = [l.strip() for l in (m.get("Recipients") or "").splitlines() if l.strip()]
    if not lignes or lignes[0].lower() != "number":
        raise ValueError("Destinataires : en-tête 'number' attendu")
    valides = [n for n in lignes[1:] if re.fullmatch(r"\+\d{9,15}", n)]
    message = m.get("Message") or ""
    if not message.strip():
        raise ValueError("Message vide")
    cout = len(valides) * max(1, math.ceil(len(message) / 160)) if m["CampaignType"].endswith("SMS") else 0
    if demarrer and cout > c["credit"]:
        raise PermissionError("Crédit insuffisant : %d disponible(s), %d nécessaire(s)" % (c["credit"], cout))
    campagne = {"Id": len(c["campagnes"]) + 1, "Name": m.get("Name"), "Title": m.get("Title"), "Message": message,
                "CampaignType": m["CampaignType"], "IsAdvertising": bool(m.get("IsAdvertising")),
                "AccountCode": m.get("AccountCode"), "Numbers": valides,
                "Invalid": [n for n in lignes[1:] if n not in valides],
                "State": "Started" if demarrer else "Draft", "Cost": cout if demarrer else 0}
    if demarrer:
        c["credit"] -= cout
    c["campagnes"].append(campagne)
    return campagne


class Handler(BaseHTTPRequestHandler):
    def _repondre(self, code, objet):
        data = json.dumps(objet, ensure_ascii=False).encode("utf-8")
        self.send_response(code)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def _traiter(self, corps):
        url = urlparse(self.path)
        cle = self.headers.get("X-Api-Key", "")
        with VERROU:
            try:
                if self.command == "POST" and url.path == "/test/credit":
                    p = json.loads(corps)
                    compte(p["key"])["credit"] = int(p["credit"])
                    return self._repondre(200, {"credit": compte(p["key"])["credit"]})
                if not re.fullmatch(r"[^/]*/[0-9a-fA-F]{40}", cle):
                    return self._repondre(401, "X-Api-Key absente ou invalide")
                if url.path != "/campaigns":
                    return self._repondre(404, "Inconnu : " + url.path)
                if self.command == "GET":
                    return self._repondre(200, {"credit": compte(cle)["credit"], "campaigns": compte(cle)["campagnes"]})
                demarrer = parse_qs(url.query).get("start", ["false"])[0].lower() == "true"
                self._repondre(201, creer(compte(cle), json.loads(corps), demarrer))
            except PermissionError as e:
                self._repondre(402, str(e))
            except (ValueError, KeyError) as e:
                self._repondre(400, str(e))

    def do_GET(self):
        self._traiter("")

    def do_POST(self):
        self._traiter(self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8"))

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    a = argparse.ArgumentParser()
    a.add_argument("--port", type=int, default=8092)
    ThreadingHTTPServer(("127.0.0.1", a.parse_args().port), Handler).serve_forever()
