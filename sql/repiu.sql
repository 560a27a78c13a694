-- Tables that 004 (RepIU) reads and writes; to merge into schema.sql.
CREATE TABLE IF NOT EXISTS app_access (
    no_app_access bigint PRIMARY KEY, title text, guid text, pin_code integer, pin_validity timestamp,
    no_rep_replicateur bigint, launcher_mode integer DEFAULT 0, options text, suspended integer DEFAULT 0,
    quarantaine integer DEFAULT 0, multirep boolean DEFAULT false, apps_id text, no_profil bigint,
    shared_key text, app_secret text, rights text);
CREATE TABLE IF NOT EXISTS params_base (nom text PRIMARY KEY, valeur text);
CREATE TABLE IF NOT EXISTS params_magasin (no_magasin bigint, nom text, valeur text, PRIMARY KEY (no_magasin, nom));
CREATE TABLE IF NOT EXISTS params_profil (no_profil bigint, nom text, valeur text, PRIMARY KEY (no_profil, nom));
CREATE TABLE IF NOT EXISTS params_magasin_profil (no_magasin bigint, no_profil bigint, nom text, valeur text, PRIMARY KEY (no_magasin, no_profil, nom));
CREATE TABLE IF NOT EXISTS profil (no_profil bigint PRIMARY KEY, utilisateur text, nom text, email text, rights text,
    type_prog integer DEFAULT 0, datafilters text, quarantaine integer DEFAULT 0);
CREATE TABLE IF NOT EXISTS groupe_profils (no_groupe_profils bigint PRIMARY KEY, nom text, rights text, quarantaine integer DEFAULT 0);
CREATE TABLE IF NOT EXISTS groupe_profils_composition (no_groupe_profils bigint, no_profil bigint, PRIMARY KEY (no_groupe_profils, no_profil));
-- messagerie interne (MetierMsg) : une ligne par boîte, reçue ou envoyée (envoye)
CREATE TABLE IF NOT EXISTS imessage (no_imessage bigserial PRIMARY KEY, no_profil bigint, envoye boolean DEFAULT false,
    dossier text, lu boolean DEFAULT false, expediteur text, destinataires text, sujet text, corps text,
    priorite integer DEFAULT 50, date_message timestamp DEFAULT now());
CREATE TABLE IF NOT EXISTS imessage_alerte (no_profil bigint, type_info integer, PRIMARY KEY (no_profil, type_info));
CREATE TABLE IF NOT EXISTS piece_jointe (no_piece_jointe bigserial PRIMARY KEY, nom text, taille integer, data bytea);
CREATE TABLE IF NOT EXISTS piece_jointe_imessage (no_piece_jointe_imessage bigserial PRIMARY KEY, no_imessage bigint,
    no_piece_jointe bigint, nom text);
-- tâches planifiées (CronTache) : dates en texte
CREATE TABLE IF NOT EXISTS crontab (no_crontab bigint PRIMARY KEY, no_profil text, no_rep_replicateur text, libelle text,
    operation text, args text DEFAULT '', options integer DEFAULT 0, minutes text, heures text, jom text, mois text,
    annee text, jos text, send_report_to text, lastexecution text DEFAULT '', lastexecution_we text DEFAULT '',
    nextexecution text, quarantaine integer DEFAULT 0);
