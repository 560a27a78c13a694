#!/usr/bin/env python3
"""Stand-in for the comm-api SMS account service that 004 norroZo.Utilitaire.SendSMS calls
(https://comm-api.sms-service.example/api/*.php). Accounts are keyed by the Basic-auth login; each account
keeps its jobs, sender name and SMS credit in memory (or in --state FILE). Credit starts at 0: only a test's
own call to POST /test/credit (login, credit) sets it. A job to send costs one credit per recipient.
Run: python3 commapi.py --port 8091 [--state file.json]; point SendSMS.CommApiUrl at http://127.0.0.1:8091."""
import argparse, base64, datetime, html, json, threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

ETAT = {"comptes": {}}
VERROU = threading.Lock()
FICHIER = None
NOUVEAU, PLANIFIE, TERMINE, ANNULE = 0, 1, 4, 5


def compte(login):
    return ETAT["comptes"].setdefault(login, {"credit": 0, "expediteur": "", "travaux": {}})


def sauver():
    if FICHIER:
        with open(FICHIER, "w") as f:
            json.dump(ETAT, f)


class Erreur(Exception):
    pass


def envoyer(c, t):
    """Sends a job: needs one credit per valid number; numbers that are not digits are invalid (code 2)."""
    valides = [n for n in t["numeros"] if n["tel"].lstrip("+").isdigit() and len(n["tel"].lstrip("+")) >= 9]
    if c["credit"] < len(valides):
        raise Erreur("Crédit SMS insuffisant : %d disponible(s), %d nécessaire(s)" % (c["credit"], len(valides)))
    c["credit"] -= len(valides)
    t["statut"] = TERMINE
    t["credit_sms_reel"] = float(len(valides))
    t["cpt_total_envoi"] = len(valides)
    t["invalides"] = [n for n in t["numeros"] if n not in valides]
    t["cpt_total_invalide"] = len(t["invalides"])


def vue(t):
    return {k: v for k, v in t.items() if k not in ("numeros", "invalides")}


def traiter(login, chemin, p):
    c = compte(login)
    travaux = c["travaux"]

    def travail():
        tid = p.get("id_travail", "")
        if tid not in travaux:
            raise Erreur("Travail %s inconnu" % tid)
        return travaux[tid]

    if chemin == "obtenirSoldeSMS.php":
        return str(c["credit"])
    if chemin == "creerEnvoi.php":
        numeros = []
        for ligne in p.get("destinataires", "").splitlines():
            champs = ligne.split(";")
            if champs[0].strip():
                numeros.append({"tel": champs[0].strip(), "ptt": champs[1].strip() if len(champs) > 1 else ""})
        if not numeros:
            raise Erreur("Aucun destinataire")
        tid = str(len(travaux) + 1)
        t = {"id_travail": int(tid), "date": datetime.datetime.now().isoformat(timespec="seconds"), "statut": NOUVEAU,
             "message": {"id": int(tid), "type": int(p.get("message_type", "0")), "titre": p.get("message_titre", ""),
                         "sujet": p.get("message_sujet", ""), "corps": p.get("message_corps", ""),
                         "publicite": p.get("message_publicite") == "1"},
             "credit_sms_prevu": float(len(numeros)), "credit_sms_reel": 0.0, "cpt_total_envoi": 0,
             "cpt_total_bloque": 0, "cpt_total_erreur": 0, "cpt_total_invalide": 0, "numeros": numeros, "invalides": []}
        if p.get("envoyer") == "1":
            envoyer(c, t)
        travaux[tid] = t
        return json.dumps(vue(t))
    if chemin == "planifierEnvoi.php":
        t = travail()
        if t["statut"] != NOUVEAU:
            raise Erreur("Le travail %d ne peut plus être planifié" % t["id_travail"])
        envoyer(c, t)
        return json.dumps(vue(t))
    if chemin == "annulerEnvoi.php":
        t = travail()
        if t["statut"] == TERMINE:
            raise Erreur("Le travail %d est déjà envoyé" % t["id_travail"])
        t["statut"] = ANNULE
        return json.dumps(vue(t))
    if chemin == "obtenirTravail.php":
        return json.dumps(vue(travail()))
    if chemin == "obtenirHistorique.php":
        debut, fin = p.get("date_debut", "0000"), p.get("date_fin", "9999") + "T99"
        return json.dumps([t["id_travail"] for t in travaux.values() if debut <= t["date"] <= fin])
    if chemin == "obtenirAdressesInvalides.php":
        return "tel;ptt;code\n" + "".join("%s;%s;2\n" % (n["tel"], n["ptt"]) for n in travail()["invalides"])
    if chemin == "changerExpediteur.php":
        exp = p.get("expediteur", "")
        if not exp or len(exp) > 11 or not exp.isalnum():
            raise Erreur("Expéditeur invalide (1 à 11 lettres ou chiffres)")
        c["expediteur"] = exp
        return "OK"
    if chemin == "obtenirReleveUtilisation.php":
        mois = p.get("date", "")[:7]
        lignes = "".join("<tr><td>%d</td><td>%s</td><td>%s</td><td>%g</td></tr>" % (
            t["id_travail"], t["date"], html.escape(t["message"]["titre"]), t["credit_sms_reel"])
            for t in travaux.values() if t["date"].startswith(mois))
        return "<html><body><h1>Relevé %s</h1><p>Solde : %d</p><table>%s</table></body></html>" % (
            html.escape(mois), c["credit"], lignes)
    raise KeyError(chemin)


class Handler(BaseHTTPRequestHandler):
    def _repondre(self, code, texte):
        data = texte.encode("utf-8")
        self.send_response(code)
        self.send_header("Content-Type", "text/plain; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def _traiter(self, corps):
        url = urlparse(self.path)
        p = {k: v[0] for k, v in parse_qs(corps, keep_blank_values=True).items()}
        with VERROU:
            if url.path == "/test/credit":
                compte(p.get("login", ""))["credit"] = int(p["credit"])
                sauver()
                return self._repondre(200, "OK")
            auth = self.headers.get("Authorization", "")
            if not auth.startswith("Basic "):
                return self._repondre(401, "Identification requise")
            login = base64.b64decode(auth[6:]).decode("utf-8").split(":", 1)[0]
            try:
                res = traiter(login, url.path.rsplit("/", 1)[-1], p)
                sauver()
                self._repondre(200, res)
            except Erreur as e:
                self._repondre(500, str(e))
            except KeyError:
                self._repondre(404, "Inconnu : " + url.path)

    def do_GET(self):
        self._traiter(urlparse(self.path).query)

    def do_POST(self):
        self._traiter(self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8"))

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    a = argparse.ArgumentParser()
    a.add_argument("--port", type=int, default=8091)
    a.add_argument("--state")
    args = a.parse_args()
    FICHIER = args.state
    if FICHIER:
        try:
            with open(FICHIER) as f:
                ETAT = json.load(f)
        except FileNotFoundError:
            pass
    ThreadingHTTPServer(("127.0.0.1", args.port), Handler).serve_forever()
