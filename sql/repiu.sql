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
