-- Mailing (003): campaigns, their clients and vouchers, client addresses and contact preferences, yield view.
CREATE TABLE IF NOT EXISTS mailing (
    no_mailing bigint PRIMARY KEY, libelle text NOT NULL DEFAULT '', date_exp date, date_clo date, params text NOT NULL DEFAULT '',
    maj integer NOT NULL DEFAULT 1, quarantaine integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS mailingmembre (
    no_mailingmembre bigint PRIMARY KEY, no_mailing bigint NOT NULL, no_membre bigint NOT NULL, no_bon bigint);
CREATE INDEX IF NOT EXISTS mailingmembre_mailing ON mailingmembre (no_mailing);
-- Contact preferences: a member linked to a diffusion with refus = true does not want to be contacted.
CREATE TABLE IF NOT EXISTS clidiffusion (no_clidiffusion bigint PRIMARY KEY, libelle text NOT NULL DEFAULT '', refus boolean NOT NULL DEFAULT false);
CREATE TABLE IF NOT EXISTS clidiffusionlien (no_clidiffusionlien bigint PRIMARY KEY, no_membre bigint NOT NULL, no_clidiffusion bigint NOT NULL);
CREATE TABLE IF NOT EXISTS pays (no_pays bigint PRIMARY KEY, libelle text NOT NULL DEFAULT '', indicatif text NOT NULL DEFAULT '33');
CREATE TABLE IF NOT EXISTS adresses (
    no_adresses bigint PRIMARY KEY, type_adr integer NOT NULL DEFAULT 0, adresse text NOT NULL DEFAULT '', cp text NOT NULL DEFAULT '',
    ville text NOT NULL DEFAULT '', no_pays bigint);
CREATE TABLE IF NOT EXISTS societe (no_societe bigint PRIMARY KEY, nom text NOT NULL DEFAULT '');
CREATE TABLE IF NOT EXISTS monnaies (no_monnaies bigint PRIMARY KEY, libelle text NOT NULL DEFAULT '', symbole text NOT NULL DEFAULT '');
ALTER TABLE membre ADD COLUMN IF NOT EXISTS code_adherent text NOT NULL DEFAULT '';
ALTER TABLE membre ADD COLUMN IF NOT EXISTS tel1 text NOT NULL DEFAULT '';
ALTER TABLE membre ADD COLUMN IF NOT EXISTS tel2 text NOT NULL DEFAULT '';
ALTER TABLE membre ADD COLUMN IF NOT EXISTS date_evt1 date;
ALTER TABLE membre ADD COLUMN IF NOT EXISTS date_evt2 date;
ALTER TABLE membre ADD COLUMN IF NOT EXISTS no_magasin bigint;
ALTER TABLE familleclient ADD COLUMN IF NOT EXISTS no_adresses bigint;
ALTER TABLE familleclient ADD COLUMN IF NOT EXISTS no_magasin bigint;
ALTER TABLE familleclient ADD COLUMN IF NOT EXISTS type_compte integer NOT NULL DEFAULT 0;
ALTER TABLE familleclient ADD COLUMN IF NOT EXISTS type_client integer NOT NULL DEFAULT 0;
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS no_monnaies bigint;
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS no_societe bigint;

-- The campaign list's change watch (ListePublipostage reActivation on entmail.flag).
CREATE OR REPLACE VIEW entmail AS SELECT no_mailing AS no_entmail, libelle, date_exp, date_clo, maj AS flag FROM mailing WHERE quarantaine = 0;
-- Sales of the clients of each campaign (yield reports, joined to entvte by no_entvte).
CREATE OR REPLACE VIEW _view_d_entmail_retours AS
    SELECT cm.no_mailing AS no_entmail, cm.no_membre, lv.no_ligvte, lv.no_entvte, lv.total,
           CASE WHEN b.date_retour IS NOT NULL THEN b.no_bon END AS no_bon_retour
    FROM mailingmembre cm JOIN ligvte lv ON lv.no_membre = cm.no_membre AND lv.quarantaine = 0 LEFT JOIN bon b ON b.no_bon = cm.no_bon;

-- Mobile number in international form (+indicatif) for SMS, NULL if the number is not a mobile (06/07 in France, 10 digits).
CREATE OR REPLACE FUNCTION getValidTelForSms(text, bigint) RETURNS text LANGUAGE sql STABLE AS $$
    SELECT CASE WHEN t ~ '^0[67][0-9]{8}$' THEN '+' || COALESCE((SELECT indicatif FROM pays WHERE no_pays = $2), '33') || substr(t, 2)
                WHEN t ~ '^\+[0-9]{10,14}$' THEN t END
    FROM (SELECT regexp_replace(COALESCE($1, ''), '[ .()-]', '', 'g') AS t) x
$$;
