-- Sales (part 005 MetierDebit, Ticket.Importation, WebConnect; 006 sale instructions), run after schema.sql.
-- Tables already in schema.sql get the columns the sales use.
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS enpvht boolean NOT NULL DEFAULT false;
ALTER TABLE modele ADD COLUMN IF NOT EXISTS no_sous_famille bigint, ADD COLUMN IF NOT EXISTS no_groupe_taxe bigint,
    ADD COLUMN IF NOT EXISTS ecotaxeht numeric(12,2), ADD COLUMN IF NOT EXISTS flag integer NOT NULL DEFAULT 0;
ALTER TABLE critmod ADD COLUMN IF NOT EXISTS no_collection bigint, ADD COLUMN IF NOT EXISTS no_niveau1 bigint, ADD COLUMN IF NOT EXISTS no_niveau2 bigint,
    ADD COLUMN IF NOT EXISTS no_niveau3 bigint, ADD COLUMN IF NOT EXISTS no_niveau4 bigint;
-- The four catalogue levels of a critmod (colour, material...).
CREATE TABLE IF NOT EXISTS niveau1 (no_niveau1 bigint PRIMARY KEY, libelle text NOT NULL DEFAULT '', quarantaine integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS niveau2 (no_niveau2 bigint PRIMARY KEY, libelle text NOT NULL DEFAULT '', quarantaine integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS niveau3 (no_niveau3 bigint PRIMARY KEY, libelle text NOT NULL DEFAULT '', quarantaine integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS niveau4 (no_niveau4 bigint PRIMARY KEY, libelle text NOT NULL DEFAULT '', quarantaine integer NOT NULL DEFAULT 0);
ALTER TABLE article ADD COLUMN IF NOT EXISTS pva numeric(12,2) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS pvaht numeric(12,2),
    ADD COLUMN IF NOT EXISTS pamp numeric(12,4) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS qvs numeric(12,3) NOT NULL DEFAULT 0,
    ADD COLUMN IF NOT EXISTS qlv numeric(12,3) NOT NULL DEFAULT 0;
ALTER TABLE codecarte ADD COLUMN IF NOT EXISTS no_carte bigint;
ALTER TABLE bon ADD COLUMN IF NOT EXISTS montant numeric(12,2) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS date_validite date,
    ADD COLUMN IF NOT EXISTS n_retour integer NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS date_retour date,
    ADD COLUMN IF NOT EXISTS no_membre bigint, ADD COLUMN IF NOT EXISTS no_magasin bigint;

-- Taxes by group: taxe1 is the TTC/HT coefficient (1.20 for 20 %).
CREATE TABLE IF NOT EXISTS groupe_taxe (
    no_groupe_taxe bigint PRIMARY KEY, libelle text NOT NULL DEFAULT '', taxe1 numeric(8,4) NOT NULL DEFAULT 1,
    taxe1_1 numeric(8,4) NOT NULL DEFAULT 0, taxe1_2 numeric(8,4) NOT NULL DEFAULT 0, taxe2 numeric(8,4) NOT NULL DEFAULT 0,
    code_tva text NOT NULL DEFAULT '', quarantaine integer NOT NULL DEFAULT 0);
-- Sub-families (classification) and their sale view.
CREATE TABLE IF NOT EXISTS classification (
    no_classification bigint PRIMARY KEY, t_coderef text, libelle text NOT NULL DEFAULT '', no_groupe_taxe bigint,
    quarantaine integer NOT NULL DEFAULT 0);
CREATE OR REPLACE VIEW vterfs AS SELECT no_classification AS no_vterfs, no_classification AS no_sous_famille, no_groupe_taxe, libelle, t_coderef AS code_rfs
    FROM classification WHERE quarantaine = 0;
-- Sale and promotion prices of an article (or of its critmod) over a period.
CREATE TABLE IF NOT EXISTS solde (
    no_solde bigint PRIMARY KEY, no_article bigint, no_critmod bigint, pvs numeric(12,2) NOT NULL, promo boolean NOT NULL DEFAULT false,
    date_debut date NOT NULL, date_fin date NOT NULL, actif boolean NOT NULL DEFAULT true, code text NOT NULL DEFAULT '',
    quarantaine integer NOT NULL DEFAULT 0);

-- Payment types: type_reg 'es', 'cc', 'ch', 'rg', 'rb' (voucher), 'cpp'/'rpp' (prepaid card use/recharge), 'ra'/'da' (deposit)...
CREATE TABLE IF NOT EXISTS reglement (
    no_reglement bigint PRIMARY KEY, type_reg varchar(8) NOT NULL, libelle text NOT NULL DEFAULT '', comportement integer NOT NULL DEFAULT 0,
    quarantaine integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS entvte (
    no_entvte bigint PRIMARY KEY, no_magasin bigint NOT NULL, date_vte date NOT NULL, caisse integer NOT NULL DEFAULT 0,
    quarantaine integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS ligvte (
    no_ligvte bigint PRIMARY KEY, no_entvte bigint NOT NULL, n_debit bigint, no_vendeur bigint, no_carte bigint, no_membre bigint,
    heure timestamp, total numeric(12,2) NOT NULL DEFAULT 0, tag text, tagmeta text, libelle varchar(50), nom_logiciel text,
    typevente integer NOT NULL DEFAULT 0, importation boolean NOT NULL DEFAULT false, annulation boolean NOT NULL DEFAULT false, no_ligvteann bigint, no_ligvtemodif bigint,
    signature text, quarantaine integer NOT NULL DEFAULT 0);
CREATE INDEX IF NOT EXISTS ligvte_tagmeta ON ligvte (tagmeta);
CREATE INDEX IF NOT EXISTS ligvte_tag ON ligvte (tag);
CREATE TABLE IF NOT EXISTS detvte (
    no_detvte bigint PRIMARY KEY, no_ligvte bigint NOT NULL, code varchar(32), libelle text, no_article bigint, no_critmod bigint,
    no_sous_famille bigint, no_collection bigint, no_vendeur bigint, no_cpcarte bigint, no_ligvteretour bigint,
    qt_vte integer NOT NULL DEFAULT 0, pv numeric(12,2) NOT NULL DEFAULT 0, pvuht numeric(12,4), pvs numeric(12,2) NOT NULL DEFAULT 0,
    pvt numeric(12,2) NOT NULL DEFAULT 0, remise numeric(12,2) NOT NULL DEFAULT 0, pvs_p numeric(12,2), pvs_a numeric(12,2), issoldeauto boolean NOT NULL DEFAULT false,
    pvsauto numeric(12,2) NOT NULL DEFAULT 0, statut integer NOT NULL DEFAULT 0, defectueux boolean NOT NULL DEFAULT false,
    venteenpoint boolean NOT NULL DEFAULT false, groupe_edit integer NOT NULL DEFAULT 0,
    taxe1 numeric(8,4) NOT NULL DEFAULT 1, taxe1_1 numeric(8,4) NOT NULL DEFAULT 0, taxe1_2 numeric(8,4) NOT NULL DEFAULT 0,
    taxe2 numeric(8,4) NOT NULL DEFAULT 0, code_tva text, pa numeric(12,4), pamp numeric(12,4) NOT NULL DEFAULT 0, heure timestamp,
    maj integer NOT NULL DEFAULT 0, flag integer NOT NULL DEFAULT 0, quarantaine integer NOT NULL DEFAULT 0);
CREATE INDEX IF NOT EXISTS detvte_ligvte ON detvte (no_ligvte);
CREATE TABLE IF NOT EXISTS modreg (
    no_modreg bigint PRIMARY KEY, no_ligvte bigint NOT NULL, no_reglement bigint NOT NULL, rg numeric(12,2) NOT NULL DEFAULT 0,
    rgdevise numeric(12,2), devise text, date_valeur date, transacid text, no_bon bigint, no_cpcarte bigint,
    quarantaine integer NOT NULL DEFAULT 0);
CREATE INDEX IF NOT EXISTS modreg_ligvte ON modreg (no_ligvte);

-- Clients: account (familleclient), members, their external keys, loyalty cards and their types, prepaid cards.
CREATE TABLE IF NOT EXISTS familleclient (no_familleclient bigint PRIMARY KEY, flag integer NOT NULL DEFAULT 0, quarantaine integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS membre (
    no_membre bigint PRIMARY KEY, no_familleclient bigint, nom text NOT NULL DEFAULT '', prenom text NOT NULL DEFAULT '',
    mail text NOT NULL DEFAULT '', telephone text NOT NULL DEFAULT '', chef boolean NOT NULL DEFAULT true, quarantaine integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS cachemembre (no_cachemembre bigint PRIMARY KEY, no_membre bigint NOT NULL, prefix text NOT NULL DEFAULT '', cle text NOT NULL);
CREATE INDEX IF NOT EXISTS cachemembre_cle ON cachemembre (prefix, cle);
CREATE TABLE IF NOT EXISTS typecarte (
    no_typecarte bigint PRIMARY KEY, libelle text NOT NULL DEFAULT '', actioncarte integer NOT NULL DEFAULT 0,
    point_par_euro numeric(8,4) NOT NULL DEFAULT 0, seuil_point integer NOT NULL DEFAULT 0, montant_cadeau numeric(12,2),
    nmois_pointflottant integer NOT NULL DEFAULT 0, quarantaine integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS carte (
    no_carte bigint PRIMARY KEY, no_membre bigint, no_typecarte bigint, no_magasin bigint, date_emit date, date_validite date,
    date_passage date, n_point integer NOT NULL DEFAULT 0, cptbonus integer NOT NULL DEFAULT 0, n_article integer NOT NULL DEFAULT 0,
    n_passage integer NOT NULL DEFAULT 0, vente numeric(12,2) NOT NULL DEFAULT 0, montant_cadeaux numeric(12,2) NOT NULL DEFAULT 0,
    total_vente numeric(12,2) NOT NULL DEFAULT 0, total_article integer NOT NULL DEFAULT 0, total_passage integer NOT NULL DEFAULT 0,
    quarantaine integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS cartepointflottant (
    no_cartepointflottant bigint PRIMARY KEY, no_carte bigint NOT NULL, datecreation date NOT NULL, point integer NOT NULL DEFAULT 0,
    pointconso integer NOT NULL DEFAULT 0, quarantaine integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS cpcarte (
    no_cpcarte bigint PRIMARY KEY, no_code bigint NOT NULL, valeur numeric(12,2) NOT NULL DEFAULT 0, valeur_max numeric(12,2) NOT NULL DEFAULT 0,
    no_membre bigint, no_magasin bigint, quarantaine integer NOT NULL DEFAULT 0);

-- returnsolde(article, date, soldes, promotions, aussi les inactives, aussi celles du critmod, code ('' = tous)):
-- the lowest sale (and/or promotion) price running on that date, 0 if none.
CREATE OR REPLACE FUNCTION returnsolde(bigint, date, boolean, boolean, boolean, boolean, text) RETURNS numeric AS $$
    SELECT COALESCE(MIN(s.pvs), 0) FROM solde AS s
    WHERE s.quarantaine = 0 AND ((s.promo AND $4) OR (NOT s.promo AND $3)) AND (s.actif OR $5) AND ($7 = '' OR s.code = $7)
      AND $2 BETWEEN s.date_debut AND s.date_fin
      AND (s.no_article = $1 OR ($6 AND s.no_critmod = (SELECT no_critmod FROM article WHERE no_article = $1)))
$$ LANGUAGE sql STABLE;
-- returnprochainsolde: the price of the next one starting after that date (the price to mark ahead), 0 if none.
CREATE OR REPLACE FUNCTION returnprochainsolde(bigint, date, boolean, boolean, boolean, boolean) RETURNS numeric AS $$
    SELECT COALESCE((SELECT s.pvs FROM solde AS s
    WHERE s.quarantaine = 0 AND ((s.promo AND $4) OR (NOT s.promo AND $3)) AND (s.actif OR $5) AND s.date_debut > $2
      AND (s.no_article = $1 OR ($6 AND s.no_critmod = (SELECT no_critmod FROM article WHERE no_article = $1)))
    ORDER BY s.date_debut, s.pvs LIMIT 1), 0)
$$ LANGUAGE sql STABLE;
-- returnanciensolde: the price of the last one ended before that date, 0 if none.
CREATE OR REPLACE FUNCTION returnanciensolde(bigint, date, boolean, boolean, boolean, boolean) RETURNS numeric AS $$
    SELECT COALESCE((SELECT s.pvs FROM solde AS s
    WHERE s.quarantaine = 0 AND ((s.promo AND $4) OR (NOT s.promo AND $3)) AND (s.actif OR $5) AND s.date_fin < $2
      AND (s.no_article = $1 OR ($6 AND s.no_critmod = (SELECT no_critmod FROM article WHERE no_article = $1)))
    ORDER BY s.date_fin DESC, s.pvs LIMIT 1), 0)
$$ LANGUAGE sql STABLE;
