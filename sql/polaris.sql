-- Tables that the Polaris client's login reads (004 GetCacheRights, MetierParametre); to merge into schema.sql.
-- The same definitions as in repiu.sql (either file may load first).
-- rights: "*" (all), a CSTRights mask or names separated by commas; type_prog: TokenKind (1 = GESTION, 2 = CAISSE).
CREATE TABLE IF NOT EXISTS profil (no_profil bigint PRIMARY KEY, utilisateur text, nom text, email text, rights text,
    type_prog integer DEFAULT 0, datafilters text, quarantaine integer DEFAULT 0);
CREATE TABLE IF NOT EXISTS groupe_profils (no_groupe_profils bigint PRIMARY KEY, nom text, rights text, quarantaine integer DEFAULT 0);
CREATE TABLE IF NOT EXISTS groupe_profils_composition (no_groupe_profils bigint, no_profil bigint, PRIMARY KEY (no_groupe_profils, no_profil));
-- 16384: the administrator profile (all rights by 004 GetCacheRights), the client's default profile.
INSERT INTO profil (no_profil, utilisateur, nom, rights, type_prog) VALUES (16384, 'admin', 'Administrateur', '*', 1) ON CONFLICT DO NOTHING;
