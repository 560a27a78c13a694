-- Polaris database: the tables, indexes, views and functions the jobs read and write (plainest working form).
-- Load into an empty database: psql -d polaris -f sql/schema.sql (idempotent).
-- Internal numbers (no_*) are bigint: low 14 bits = NUR of the replicator that made them.
-- A unique index whose key needs a controller names its RenviNex.ControlCle class in COMMENT ON INDEX.

-- Replication: job queue (RepJob), per-table maxima, number mapping, named internal values
CREATE TABLE IF NOT EXISTS operations (
    pk_id bigint PRIMARY KEY,
    op_id bigint,
    oa bigint NOT NULL DEFAULT 0,
    priority integer NOT NULL DEFAULT 0,
    typeop integer NOT NULL DEFAULT 0,
    flag integer NOT NULL DEFAULT 0,
    version double precision NOT NULL DEFAULT 0,
    typeoperation integer NOT NULL DEFAULT 0,
    opsize integer NOT NULL DEFAULT 0,
    maj timestamp,
    date_insert timestamp NOT NULL DEFAULT now(),
    rs integer NOT NULL DEFAULT 0,
    no_magasins bigint[],
    instruction text NOT NULL DEFAULT '',
    erreur text
);
CREATE INDEX IF NOT EXISTS operations_op_id ON operations (op_id);
CREATE INDEX IF NOT EXISTS operations_priority_oa ON operations (priority, oa);

CREATE TABLE IF NOT EXISTS maxtable (
    nomtable varchar(64) PRIMARY KEY,
    max_no_interne bigint NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS maxcodebarre (
    type integer PRIMARY KEY,
    max_code varchar(32) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS mappage (
    nomtable varchar(64) NOT NULL,
    vno_interne bigint NOT NULL,
    rno_interne bigint NOT NULL,
    PRIMARY KEY (nomtable, vno_interne)
);

CREATE TABLE IF NOT EXISTS internaldatas (
    data_name varchar(64) PRIMARY KEY,
    data_value text
);

-- Replicators known to this one, their maps, resync requests and store groups
CREATE TABLE IF NOT EXISTS groupe_magasins (
    no_groupe_magasins bigint PRIMARY KEY,
    libelle varchar(64) NOT NULL DEFAULT '',
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS rep_replicateur (
    no_rep_replicateur bigint PRIMARY KEY,
    url varchar(255) NOT NULL DEFAULT '127.0.0.1',
    port integer NOT NULL DEFAULT 7200,
    map_point text NOT NULL DEFAULT '',
    map_point_date timestamp NOT NULL DEFAULT now(),
    no_magasin text NOT NULL DEFAULT '',
    no_groupe_magasins text NOT NULL DEFAULT '',
    repconf text NOT NULL DEFAULT '',
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS rep_sync (
    no_rep_sync bigint PRIMARY KEY,
    no_rep_replicateur bigint NOT NULL,
    date_request timestamp,
    date_modif timestamp,
    state integer NOT NULL DEFAULT 0
);

-- Business tables the jobs touch (stores, articles, sizes, orders, barcodes)
CREATE TABLE IF NOT EXISTS magasin (
    no_magasin bigint PRIMARY KEY,
    code_magasin integer NOT NULL,
    nom varchar(64) NOT NULL DEFAULT '',
    ville varchar(64) NOT NULL DEFAULT '',
    t_nomsociete varchar(64) NOT NULL DEFAULT '',
    t_symbole varchar(8) NOT NULL DEFAULT '',
    mail1 varchar(128) NOT NULL DEFAULT '',
    code_depot bigint,
    enpvht boolean NOT NULL DEFAULT false,
    no_societe bigint, no_pays bigint, no_monnaies bigint, no_double_monnaie bigint, no_rev_entite bigint,
    adresse1 text NOT NULL DEFAULT '', adresse2 text NOT NULL DEFAULT '', adresse3 text NOT NULL DEFAULT '', code_postal text NOT NULL DEFAULT '',
    siret text NOT NULL DEFAULT '', tel1 text NOT NULL DEFAULT '', fax text NOT NULL DEFAULT '', codefederal text NOT NULL DEFAULT '',
    codeprovinciale text NOT NULL DEFAULT '',
    t_lastmodif timestamp NOT NULL DEFAULT now(),
    quarantaine integer NOT NULL DEFAULT 0
);
CREATE UNIQUE INDEX IF NOT EXISTS magasin_code ON magasin (code_magasin);

CREATE TABLE IF NOT EXISTS magasin_groupe (
    no_magasin_groupe bigint PRIMARY KEY,
    no_magasin bigint NOT NULL,
    no_groupe_magasins bigint NOT NULL
);

CREATE TABLE IF NOT EXISTS modele (
    no_modele bigint PRIMARY KEY,
    code_modele varchar(32) NOT NULL DEFAULT '',
    coderef text,
    libelle varchar(64) NOT NULL DEFAULT '',
    no_sous_famille bigint,
    no_groupe_taxe bigint,
    ecotaxeht numeric(12,2),
    no_grille_taille bigint,
    no_marque bigint NOT NULL DEFAULT 0, no_categorie1 bigint NOT NULL DEFAULT 0, no_categorie2 bigint NOT NULL DEFAULT 0,
    no_categorie3 bigint NOT NULL DEFAULT 0, no_categorie4 bigint NOT NULL DEFAULT 0,
    flag integer NOT NULL DEFAULT 0,
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS critmod (
    no_critmod bigint PRIMARY KEY,
    no_modele bigint,
    libelle varchar(64) NOT NULL DEFAULT '',
    coderef text,
    no_collection bigint,
    no_niveau1 bigint,
    no_niveau2 bigint,
    no_niveau3 bigint,
    no_niveau4 bigint,
    pm boolean NOT NULL DEFAULT false,
    quarantaine integer NOT NULL DEFAULT 0
);

-- The four catalogue levels of a critmod (colour, material...).
CREATE TABLE IF NOT EXISTS niveau1 (no_niveau1 bigint PRIMARY KEY, libelle text NOT NULL DEFAULT '', quarantaine integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS niveau2 (no_niveau2 bigint PRIMARY KEY, libelle text NOT NULL DEFAULT '', quarantaine integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS niveau3 (no_niveau3 bigint PRIMARY KEY, libelle text NOT NULL DEFAULT '', quarantaine integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS niveau4 (no_niveau4 bigint PRIMARY KEY, libelle text NOT NULL DEFAULT '', quarantaine integer NOT NULL DEFAULT 0);

CREATE TABLE IF NOT EXISTS libtaille (
    no_libtaille bigint PRIMARY KEY,
    libelle varchar(16) NOT NULL DEFAULT '',
    ordre integer NOT NULL DEFAULT 0,
    no_grille_taille bigint,
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS article (
    no_article bigint PRIMARY KEY,
    no_magasin bigint NOT NULL REFERENCES magasin (no_magasin),
    no_critmod bigint,
    no_libtaille bigint,
    stock numeric(12,3) NOT NULL DEFAULT 0,
    qrev numeric(12,3) NOT NULL DEFAULT 0,
    cde numeric(12,3) NOT NULL DEFAULT 0,
    qvt numeric(12,3) NOT NULL DEFAULT 0,
    qvs numeric(12,3) NOT NULL DEFAULT 0,
    qlv numeric(12,3) NOT NULL DEFAULT 0,
    pva numeric(12,2) NOT NULL DEFAULT 0,
    pvaht numeric(12,2),
    pvb numeric(12,2) NOT NULL DEFAULT 0, pvc numeric(12,2) NOT NULL DEFAULT 0, pvd numeric(12,2) NOT NULL DEFAULT 0,
    pve numeric(12,2) NOT NULL DEFAULT 0, pvf numeric(12,2) NOT NULL DEFAULT 0,
    pa numeric(12,4) NOT NULL DEFAULT 0, pa_hc numeric(12,4) NOT NULL DEFAULT 0,
    pamp numeric(12,4) NOT NULL DEFAULT 0,
    no_dispotaille bigint,
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS entcde (
    no_entcde bigint PRIMARY KEY,
    no_magasin bigint,
    no_double_monnaie bigint,
    date_ent date,
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS ligcde (
    no_ligcde bigint PRIMARY KEY,
    no_entcde bigint NOT NULL,
    no_critmod bigint,
    date_liv date
);

CREATE TABLE IF NOT EXISTS detcde (
    no_detcde bigint PRIMARY KEY,
    no_ligcde bigint NOT NULL,
    no_article bigint NOT NULL,
    qt_cde numeric(12,3) NOT NULL DEFAULT 0,
    qt_liv numeric(12,3) NOT NULL DEFAULT 0,
    qt_ann numeric(12,3) NOT NULL DEFAULT 0,
    pa2 numeric(12,4) NOT NULL DEFAULT 0, pa_hc2 numeric(12,4) NOT NULL DEFAULT 0, pv numeric(12,2), pv2 numeric(12,2), pvht2 numeric(12,2)
);

-- Stock movements (receipts, transfers) with their prices, read to guess the prices of a new article
CREATE TABLE IF NOT EXISTS entmvt (no_entmvt bigint PRIMARY KEY, no_magasin bigint, no_double_monnaie bigint, date_ent date, quarantaine integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS ligmvt (no_ligmvt bigint PRIMARY KEY, no_entmvt bigint NOT NULL, no_critmod bigint);
CREATE TABLE IF NOT EXISTS detmvt (
    no_detmvt bigint PRIMARY KEY, no_ligmvt bigint NOT NULL, no_article bigint, qt numeric(12,3) NOT NULL DEFAULT 0,
    pa2 numeric(12,4) NOT NULL DEFAULT 0, pa_hc2 numeric(12,4) NOT NULL DEFAULT 0, pv numeric(12,2), pv2 numeric(12,2), pvht2 numeric(12,2));

-- Sizes a critmod is sold in
CREATE TABLE IF NOT EXISTS dispotaille (no_dispotaille bigint PRIMARY KEY, no_critmod bigint NOT NULL, no_libtaille bigint NOT NULL, quarantaine integer NOT NULL DEFAULT 0);

CREATE TABLE IF NOT EXISTS code (
    no_code bigint PRIMARY KEY,
    code varchar(32),
    type integer NOT NULL DEFAULT 0
);
CREATE UNIQUE INDEX IF NOT EXISTS code_code_type ON code (code, type);
COMMENT ON INDEX code_code_type IS 'RenviNex.ControlCle.K_Ean_Type';

CREATE TABLE IF NOT EXISTS critcode (
    no_critcode bigserial PRIMARY KEY,
    no_code bigint NOT NULL UNIQUE REFERENCES code (no_code),
    no_critmod bigint REFERENCES critmod (no_critmod),
    no_libtaille bigint REFERENCES libtaille (no_libtaille),
    no_dispotaille bigint REFERENCES dispotaille (no_dispotaille)
);

CREATE TABLE IF NOT EXISTS codecarte (
    no_codecarte bigint PRIMARY KEY,
    no_code bigint NOT NULL,
    no_carte bigint
);

CREATE TABLE IF NOT EXISTS bon (
    no_bon bigint PRIMARY KEY,
    no_code bigint,
    montant numeric(12,2) NOT NULL DEFAULT 0,
    date_validite date,
    n_retour integer NOT NULL DEFAULT 0,
    date_retour date,
    no_membre bigint,
    no_magasin bigint,
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS vendeur (
    no_vendeur bigint PRIMARY KEY,
    no_code bigint,
    code_vendeur integer NOT NULL DEFAULT 0,
    nom varchar(64) NOT NULL DEFAULT '',
    prenom varchar(64) NOT NULL DEFAULT '',
    no_rev_user bigint,
    quarantaine integer NOT NULL DEFAULT 0
);

-- Catalogue tree (rayon > famille > sous_famille), collections (seasons, each ends when the next begins) and purchase plans:
-- an active plan (maj = 2) of a collection sums the moves and orders of its filter into detplan, at its detail level (niveaudetail).
CREATE TABLE IF NOT EXISTS famille (no_famille bigint PRIMARY KEY, no_rayon bigint NOT NULL DEFAULT 0, libelle text NOT NULL DEFAULT '', quarantaine integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS sous_famille (no_sous_famille bigint PRIMARY KEY, no_famille bigint NOT NULL DEFAULT 0, libelle text NOT NULL DEFAULT '', code_rfs text, quarantaine integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS marque (no_marque bigint PRIMARY KEY, nom text NOT NULL DEFAULT '', quarantaine integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS collection (no_collection bigint PRIMARY KEY, libelle text NOT NULL DEFAULT '', date_debut date NOT NULL, quarantaine integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS entplan (
    no_entplan bigint PRIMARY KEY, libelle text NOT NULL DEFAULT '', no_collection bigint, filtrexml text NOT NULL DEFAULT '',
    niveaudetail integer NOT NULL DEFAULT 0, maj integer NOT NULL DEFAULT 0, quarantaine integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS detplan (
    no_detplan bigint PRIMARY KEY, no_entplan bigint NOT NULL, no_magasin bigint, no_rayon bigint, no_famille bigint, no_sous_famille bigint,
    no_marque bigint, no_categorie1 bigint, no_categorie2 bigint, no_categorie3 bigint, no_categorie4 bigint, no_niveau1 bigint, no_niveau2 bigint,
    no_niveau3 bigint, no_niveau4 bigint, no_libtaille bigint, qteplan integer NOT NULL DEFAULT 0, paplan numeric(14,4) NOT NULL DEFAULT 0,
    qteencours integer NOT NULL DEFAULT 0, paencours numeric(14,4) NOT NULL DEFAULT 0, qterestcde integer NOT NULL DEFAULT 0,
    parestcde numeric(14,4) NOT NULL DEFAULT 0, quarantaine integer NOT NULL DEFAULT 0);

-- Web catalogue (si_*): what each site (si_site) publishes; a critmod published on a site brings its model, brand,
-- categories and themes (thememodele) with it.
CREATE TABLE IF NOT EXISTS si_site (no_si_site bigint PRIMARY KEY, libelle text NOT NULL DEFAULT '', quarantaine integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS thememodele (no_thememodele bigint PRIMARY KEY, no_theme bigint NOT NULL, no_modele bigint NOT NULL);
CREATE TABLE IF NOT EXISTS si_critmod (no_si_critmod bigint PRIMARY KEY, no_si_site bigint NOT NULL, no_critmod bigint NOT NULL, libelle text NOT NULL DEFAULT '',
    description text NOT NULL DEFAULT '', quarantaine integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS si_modele (no_si_modele bigint PRIMARY KEY, no_si_site bigint NOT NULL, no_modele bigint NOT NULL, libelle text NOT NULL DEFAULT '',
    description text NOT NULL DEFAULT '', quarantaine integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS si_marque (no_si_marque bigint PRIMARY KEY, no_si_site bigint NOT NULL, no_marque bigint NOT NULL, libelle text NOT NULL DEFAULT '',
    description text NOT NULL DEFAULT '', quarantaine integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS si_sous_famille (no_si_sous_famille bigint PRIMARY KEY, no_si_site bigint NOT NULL, no_sous_famille bigint NOT NULL, libelle text NOT NULL DEFAULT '',
    description text NOT NULL DEFAULT '', quarantaine integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS si_categorie1 (no_si_categorie1 bigint PRIMARY KEY, no_si_site bigint NOT NULL, no_categorie1 bigint NOT NULL, libelle text NOT NULL DEFAULT '',
    description text NOT NULL DEFAULT '', quarantaine integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS si_categorie2 (no_si_categorie2 bigint PRIMARY KEY, no_si_site bigint NOT NULL, no_categorie2 bigint NOT NULL, libelle text NOT NULL DEFAULT '',
    description text NOT NULL DEFAULT '', quarantaine integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS si_categorie3 (no_si_categorie3 bigint PRIMARY KEY, no_si_site bigint NOT NULL, no_categorie3 bigint NOT NULL, libelle text NOT NULL DEFAULT '',
    description text NOT NULL DEFAULT '', quarantaine integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS si_categorie4 (no_si_categorie4 bigint PRIMARY KEY, no_si_site bigint NOT NULL, no_categorie4 bigint NOT NULL, libelle text NOT NULL DEFAULT '',
    description text NOT NULL DEFAULT '', quarantaine integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS si_theme (no_si_theme bigint PRIMARY KEY, no_si_site bigint NOT NULL, no_theme bigint NOT NULL, libelle text NOT NULL DEFAULT '',
    description text NOT NULL DEFAULT '', quarantaine integer NOT NULL DEFAULT 0);
-- One row per site and published item: the insert-or-update instructions find the existing row by these keys.
CREATE UNIQUE INDEX IF NOT EXISTS si_critmod_site ON si_critmod (no_si_site, no_critmod);
CREATE UNIQUE INDEX IF NOT EXISTS si_modele_site ON si_modele (no_si_site, no_modele);
CREATE UNIQUE INDEX IF NOT EXISTS si_marque_site ON si_marque (no_si_site, no_marque);
CREATE UNIQUE INDEX IF NOT EXISTS si_categorie1_site ON si_categorie1 (no_si_site, no_categorie1);
CREATE UNIQUE INDEX IF NOT EXISTS si_categorie2_site ON si_categorie2 (no_si_site, no_categorie2);
CREATE UNIQUE INDEX IF NOT EXISTS si_categorie3_site ON si_categorie3 (no_si_site, no_categorie3);
CREATE UNIQUE INDEX IF NOT EXISTS si_categorie4_site ON si_categorie4 (no_si_site, no_categorie4);
CREATE UNIQUE INDEX IF NOT EXISTS si_theme_site ON si_theme (no_si_site, no_theme);

-- Sales (005 MetierDebit, Ticket.Importation, WebConnect; 006 sale instructions; 001 charts)
-- Taxes by group: taxe1 is the TTC/HT coefficient (1.20 for 20 %).
CREATE TABLE IF NOT EXISTS groupe_taxe (
    no_groupe_taxe bigint PRIMARY KEY, libelle text NOT NULL DEFAULT '', taxe1 numeric(8,4) NOT NULL DEFAULT 1,
    taxe1_1 numeric(8,4) NOT NULL DEFAULT 0, taxe1_2 numeric(8,4) NOT NULL DEFAULT 0, taxe2 numeric(8,4) NOT NULL DEFAULT 0,
    code_tva text NOT NULL DEFAULT '', quarantaine integer NOT NULL DEFAULT 0);
-- Sub-families (classification, read through the view vterfs).
CREATE TABLE IF NOT EXISTS classification (
    no_classification bigint PRIMARY KEY, t_coderef text, libelle text NOT NULL DEFAULT '', no_groupe_taxe bigint,
    quarantaine integer NOT NULL DEFAULT 0);
-- Sale and promotion prices of an article (or of its critmod) over a period.
CREATE TABLE IF NOT EXISTS solde (
    no_solde bigint PRIMARY KEY, no_article bigint, no_critmod bigint, pvs numeric(12,2) NOT NULL, promo boolean NOT NULL DEFAULT false,
    date_debut date NOT NULL, date_fin date NOT NULL, actif boolean NOT NULL DEFAULT true, code text NOT NULL DEFAULT '',
    quarantaine integer NOT NULL DEFAULT 0);
-- A markdown season (soldeentete), its stores (soldemagasin) and each article's markdowns there: p1..p6 % and sale prices pvs1..pvs6.
CREATE TABLE IF NOT EXISTS soldeentete (no_soldeentete bigint PRIMARY KEY, libelle text NOT NULL DEFAULT '', quarantaine integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS soldemagasin (
    no_soldemagasin bigint PRIMARY KEY, no_soldeentete bigint NOT NULL, no_magasin bigint NOT NULL, quarantaine integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS soldeprix (
    no_soldeprix bigint PRIMARY KEY, no_soldemagasin bigint NOT NULL, no_article bigint NOT NULL,
    p1 numeric(12,2) NOT NULL DEFAULT 0, pvs1 numeric(12,2) NOT NULL DEFAULT 0, p2 numeric(12,2) NOT NULL DEFAULT 0, pvs2 numeric(12,2) NOT NULL DEFAULT 0,
    p3 numeric(12,2) NOT NULL DEFAULT 0, pvs3 numeric(12,2) NOT NULL DEFAULT 0, p4 numeric(12,2) NOT NULL DEFAULT 0, pvs4 numeric(12,2) NOT NULL DEFAULT 0,
    p5 numeric(12,2) NOT NULL DEFAULT 0, pvs5 numeric(12,2) NOT NULL DEFAULT 0, p6 numeric(12,2) NOT NULL DEFAULT 0, pvs6 numeric(12,2) NOT NULL DEFAULT 0,
    quarantaine integer NOT NULL DEFAULT 0, UNIQUE (no_soldemagasin, no_article));

-- Payment types: type_reg 'es', 'cc', 'ch', 'rg', 'rb' (voucher), 'cpp'/'rpp' (prepaid card use/recharge), 'ra'/'da' (deposit)...
CREATE TABLE IF NOT EXISTS reglement (
    no_reglement bigint PRIMARY KEY, type_reg varchar(8) NOT NULL, libelle text NOT NULL DEFAULT '', comportement integer NOT NULL DEFAULT 0,
    libellecourt text NOT NULL DEFAULT '', flag integer NOT NULL DEFAULT 0, no_monnaies bigint, no_rev_reglement bigint, quarantaine integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS entvte (
    no_entvte bigint PRIMARY KEY, no_magasin bigint NOT NULL, date_vte date NOT NULL, caisse integer NOT NULL DEFAULT 0,
    datecreate date NOT NULL DEFAULT current_date, ouverture timestamp, quarantaine integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS ligvte (
    no_ligvte bigint PRIMARY KEY, no_entvte bigint NOT NULL, n_debit bigint, no_vendeur bigint, no_carte bigint, no_membre bigint,
    heure timestamp, total numeric(12,2) NOT NULL DEFAULT 0, tag text, tagmeta text, libelle varchar(50), nom_logiciel text,
    typevente integer NOT NULL DEFAULT 0, importation boolean NOT NULL DEFAULT false, annulation boolean NOT NULL DEFAULT false, no_ligvteann bigint, no_ligvtemodif bigint,
    signature text, version bigint NOT NULL DEFAULT 0, ticket text, no_rev_entite bigint, no_rev_user bigint, no_rev_profil bigint,
    n_ligne integer NOT NULL DEFAULT 0, modeecole boolean NOT NULL DEFAULT false, tiketmail boolean, tiketclient boolean, nomlogiciel text,
    exterieur boolean NOT NULL DEFAULT false, no_carte_compte bigint, n_point numeric(12,2), soldepoint numeric(12,2), pvtht numeric(12,2),
    pvtttc numeric(12,2), remisettc numeric(12,2), quarantaine integer NOT NULL DEFAULT 0);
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
    maj integer NOT NULL DEFAULT 0, flag integer NOT NULL DEFAULT 0, pvtttc numeric(12,2) NOT NULL DEFAULT 0, qteres integer NOT NULL DEFAULT 0,
    code_ligne integer NOT NULL DEFAULT 0, no_classification bigint, remiseartttc numeric(12,2) NOT NULL DEFAULT 0, pvtht numeric(12,2) NOT NULL DEFAULT 0,
    no_libelleproduit bigint, no_rev_user bigint, quarantaine integer NOT NULL DEFAULT 0);
CREATE INDEX IF NOT EXISTS detvte_ligvte ON detvte (no_ligvte);
CREATE TABLE IF NOT EXISTS modreg (
    no_modreg bigint PRIMARY KEY, no_ligvte bigint NOT NULL, no_reglement bigint NOT NULL, rg numeric(12,2) NOT NULL DEFAULT 0,
    rgdevise numeric(12,2), devise text, date_dif date, transacid text, no_bon bigint, no_cpcarte bigint,
    no_rev_reglement bigint, taux numeric(12,6), valeurdevise numeric(12,2), quarantaine integer NOT NULL DEFAULT 0);
CREATE INDEX IF NOT EXISTS modreg_ligvte ON modreg (no_ligvte);

-- Customer orders (si_*: web/back-office reservations): header (etat 1 = fully served, 2 = partly), lines per critmod,
-- quantities per article; ligvtecdecli links the sale that serves an order.
CREATE TABLE IF NOT EXISTS si_entcdecli (no_si_entcdecli bigint PRIMARY KEY, no_membre bigint, no_magasin bigint, date_cde date, etat integer NOT NULL DEFAULT 0,
    quarantaine integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS si_ligcdecli (no_si_ligcdecli bigint PRIMARY KEY, no_si_entcdecli bigint NOT NULL, no_critmod bigint, quarantaine integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS si_detcdecli (
    no_si_detcdecli bigint PRIMARY KEY, no_si_ligcdecli bigint NOT NULL, no_article bigint, qte_cde integer NOT NULL DEFAULT 0,
    qte_exp integer NOT NULL DEFAULT 0, qte_annul integer NOT NULL DEFAULT 0, quarantaine integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS ligvtecdecli (no_ligvtecdecli bigserial PRIMARY KEY, no_si_entcdecli bigint NOT NULL REFERENCES si_entcdecli,
    no_ligvte bigint NOT NULL REFERENCES ligvte);

-- Clients: account (familleclient), members, their external keys, loyalty cards and their types, prepaid cards.
CREATE TABLE IF NOT EXISTS familleclient (no_familleclient bigint PRIMARY KEY, flag integer NOT NULL DEFAULT 0, no_adresses bigint, no_magasin bigint,
    type_compte integer NOT NULL DEFAULT 0, type_client integer NOT NULL DEFAULT 0, quarantaine integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS membre (
    no_membre bigint PRIMARY KEY, no_familleclient bigint, nom text NOT NULL DEFAULT '', prenom text NOT NULL DEFAULT '',
    mail text NOT NULL DEFAULT '', telephone text NOT NULL DEFAULT '', chef boolean NOT NULL DEFAULT true, code_adherent text NOT NULL DEFAULT '',
    tel1 text NOT NULL DEFAULT '', tel2 text NOT NULL DEFAULT '', date_naissance date, date_evt1 date, date_evt2 date, no_magasin bigint, quarantaine integer NOT NULL DEFAULT 0);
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
    t_lastmodif timestamp NOT NULL DEFAULT now(),
    quarantaine integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS cartepointflottant (
    no_cartepointflottant bigint PRIMARY KEY, no_carte bigint NOT NULL, datecreation date NOT NULL, point integer NOT NULL DEFAULT 0,
    pointconso integer NOT NULL DEFAULT 0, quarantaine integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS cpcarte (
    no_cpcarte bigint PRIMARY KEY, no_code bigint NOT NULL, valeur numeric(12,2) NOT NULL DEFAULT 0, valeur_max numeric(12,2) NOT NULL DEFAULT 0,
    no_membre bigint, no_magasin bigint, quarantaine integer NOT NULL DEFAULT 0);

-- Photos (004 PhotoHelper, 006 InsertPhoto): data is the image in base64, emptied once the file is on disk (ZonePath/medias/photos).
CREATE TABLE IF NOT EXISTS photo (no_photo bigint PRIMARY KEY, data text DEFAULT '', quarantaine integer DEFAULT 0);

-- Profiles, rights, parameters and application accesses (004, Polaris login: GetCacheRights, MetierParametre)
-- rights: "*" (all), a CSTRights mask or names separated by commas; type_prog: TokenKind (1 = GESTION, 2 = CAISSE).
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
    type_prog integer DEFAULT 0, datafilters text, no_rev_user bigint, quarantaine integer DEFAULT 0);
CREATE TABLE IF NOT EXISTS groupe_profils (no_groupe_profils bigint PRIMARY KEY, nom text, rights text, quarantaine integer DEFAULT 0);
CREATE TABLE IF NOT EXISTS groupe_profils_composition (no_groupe_profils bigint, no_profil bigint, PRIMARY KEY (no_groupe_profils, no_profil));

-- 16384: the administrator profile (all rights by 004 GetCacheRights), the client's default profile.
INSERT INTO profil (no_profil, utilisateur, nom, rights, type_prog) VALUES (16384, 'admin', 'Administrateur', '*', 1) ON CONFLICT DO NOTHING;

-- Internal messages (004 MetierMsg): one row per mailbox, received or sent (envoye); attachments
CREATE TABLE IF NOT EXISTS imessage (no_imessage bigserial PRIMARY KEY, no_profil bigint, envoye boolean DEFAULT false,
    dossier text, lu boolean DEFAULT false, expediteur text, destinataires text, sujet text, corps text,
    priorite integer DEFAULT 50, date_message timestamp DEFAULT now());
CREATE TABLE IF NOT EXISTS imessage_alerte (no_profil bigint, type_info integer, PRIMARY KEY (no_profil, type_info));
CREATE TABLE IF NOT EXISTS piece_jointe (no_piece_jointe bigserial PRIMARY KEY, nom text, taille integer, data bytea);
CREATE TABLE IF NOT EXISTS piece_jointe_imessage (no_piece_jointe_imessage bigserial PRIMARY KEY, no_imessage bigint,
    no_piece_jointe bigint, nom text);

-- Scheduled tasks (004 CronTache, 002 CronDesigner): dates as text
CREATE TABLE IF NOT EXISTS crontab (no_crontab bigint PRIMARY KEY, no_profil text, no_rep_replicateur text, libelle text,
    operation text, args text DEFAULT '', options integer DEFAULT 0, minutes text, heures text, jom text, mois text,
    annee text, jos text, send_report_to text, lastexecution text DEFAULT '', lastexecution_we text DEFAULT '',
    nextexecution text, quarantaine integer DEFAULT 0);

-- Companies, countries, currencies (stores belong to a company; NF525 snapshots read them)
CREATE TABLE IF NOT EXISTS societe (
    no_societe bigint PRIMARY KEY, nom text NOT NULL DEFAULT '', no_pays bigint, adresse1 text NOT NULL DEFAULT '', adresse2 text NOT NULL DEFAULT '',
    adresse3 text NOT NULL DEFAULT '', code_postal text NOT NULL DEFAULT '', ville text NOT NULL DEFAULT '', siret text NOT NULL DEFAULT '',
    tva_intra text NOT NULL DEFAULT '', code_naf text NOT NULL DEFAULT '', tel1 text NOT NULL DEFAULT '', fax text NOT NULL DEFAULT '',
    mail1 text NOT NULL DEFAULT '', codefsoc text NOT NULL DEFAULT '', date_exercice date NOT NULL DEFAULT '2000-01-01',
    formejuridique text NOT NULL DEFAULT '', capitalsocial text NOT NULL DEFAULT '', rcs text NOT NULL DEFAULT '',
    villedugreffe text NOT NULL DEFAULT '', rm text NOT NULL DEFAULT '', no_rev_entite bigint, quarantaine integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS pays (no_pays bigint PRIMARY KEY, pays text NOT NULL DEFAULT '', libelle text NOT NULL DEFAULT '', province text NOT NULL DEFAULT '',
    indicatif text NOT NULL DEFAULT '33', quarantaine integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS monnaies (no_monnaies bigint PRIMARY KEY, nom text NOT NULL DEFAULT '', libelle text NOT NULL DEFAULT '', symbole text NOT NULL DEFAULT '',
    code_int_a text, quarantaine integer NOT NULL DEFAULT 0);

-- NF525: snapshots of stores/companies, users and payment types (md5 of identity data), signed grand tickets and grand totals
CREATE TABLE IF NOT EXISTS rev_entite (
    no_rev_entite bigint PRIMARY KEY, no_magasin bigint, no_societe bigint, no_pays bigint, adresse1 text, adresse2 text, adresse3 text,
    code_postal text, ville text, siret text, tva_intra text, code_naf text, tel1 text, fax text, mail1 text, pays text, nom text,
    raisonsociale text, code_entite text, symbole text, codefederal text, codeprovinciale text, codefsoc text, date_exercice date,
    formejuridique text, capitalsocial text, rcs text, villedugreffe text, rm text, date_modif timestamp, md5 text);
CREATE TABLE IF NOT EXISTS rev_user (
    no_rev_user bigint PRIMARY KEY, no_vendeur bigint, no_profil bigint, code_user bigint, nom text, prenom text, type_user text,
    date_modif timestamp, md5 text);
CREATE TABLE IF NOT EXISTS rev_reglement (
    no_rev_reglement bigint PRIMARY KEY, no_reglement bigint, libelle text, libellecourt text, type_reg text, flag integer,
    no_monnaies bigint, libelledevise text, date_modif timestamp, md5 text);
CREATE TABLE IF NOT EXISTS grandticket (
    no_ligvte bigint PRIMARY KEY, montantpartaux text NOT NULL DEFAULT '', gt numeric(14,2) NOT NULL DEFAULT 0, gtp numeric(14,2) NOT NULL DEFAULT 0,
    gtr numeric(14,2) NOT NULL DEFAULT 0, heurecloture timestamp, version integer NOT NULL DEFAULT 0, signature text, signature_dv text);

CREATE TABLE IF NOT EXISTS tvavte (
    no_tvavte bigint PRIMARY KEY, no_ligvte bigint NOT NULL, code_ligne integer NOT NULL DEFAULT 0, code_tva text, taxe1 numeric(8,4) NOT NULL DEFAULT 1,
    pvtht numeric(12,2) NOT NULL DEFAULT 0, tva numeric(12,2) NOT NULL DEFAULT 0, pvtttc numeric(12,2) NOT NULL DEFAULT 0,
    remisettc numeric(12,2) NOT NULL DEFAULT 0, remiseartttc numeric(12,2) NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS libelleproduit (no_libelleproduit bigint PRIMARY KEY, libelle text NOT NULL DEFAULT '', tailleenvente text, unite text);
-- Reprints (duplicata) of tickets and invoices, invoices with their lines, taxes and payments, the sales and stock moves they invoice.
CREATE TABLE IF NOT EXISTS duplicata (
    no_duplicata bigint PRIMARY KEY, no_ligvte bigint, no_facture bigint, ticket text, type_impression integer, no_rev_user bigint, heure timestamp,
    version bigint NOT NULL DEFAULT 0, motif text, signature text);
CREATE TABLE IF NOT EXISTS facture (
    no_facture bigint PRIMARY KEY, codefsoc text, annee integer, codefacture bigint, sens integer, type integer, t_annulation boolean NOT NULL DEFAULT false,
    no_last_facture bigint, datecreation date, heure timestamp, dateexigibilite date, no_rev_entite bigint, no_rev_client bigint, no_rev_profil bigint,
    no_membre bigint, ac_nom text, ac_raisonsociale text NOT NULL DEFAULT '', ac_adresse1 text, ac_adresse2 text, ac_adresse3 text, ac_code_poste text,
    ac_ville text, ac_pays text, ac_tva_intra text, ac_siret text, ac_rcs text, montantpartaux text NOT NULL DEFAULT '',
    ecotaxeht numeric(12,2) NOT NULL DEFAULT 0, pvtht numeric(12,2) NOT NULL DEFAULT 0, remisettc numeric(12,2), frais numeric(12,2), tva numeric(12,2),
    pvtttc numeric(12,2) NOT NULL DEFAULT 0, acompte numeric(12,2), montantnet numeric(12,2), version bigint NOT NULL DEFAULT 0, nomlogiciel text,
    typeversion integer, signature text);
CREATE TABLE IF NOT EXISTS facturelien (no_facturelien bigint PRIMARY KEY, no_facture bigint NOT NULL);
CREATE TABLE IF NOT EXISTS facturelig (
    no_facturelig bigint PRIMARY KEY, no_facturelien bigint NOT NULL, nligne integer NOT NULL DEFAULT 0, code_modele text, niveau1 text, niveau2 text,
    niveau3 text, niveau4 text, taille text, libelleproduit text, code text, qt_vte integer NOT NULL DEFAULT 0, unite text, pvuht numeric(12,4),
    pvtht numeric(12,2), code_tva text, taxe1 numeric(8,4), pvuttc numeric(12,4), tva numeric(12,2), pvtttc numeric(12,2), dateliv date,
    ecotaxe numeric(12,2), ecotaxeht numeric(12,2), remiseht numeric(12,2), remisettc numeric(12,2));
CREATE TABLE IF NOT EXISTS tvafacture (
    no_tvafacture bigint PRIMARY KEY, no_facture bigint NOT NULL, code_ligne integer NOT NULL DEFAULT 0, code_tva text, taxe1 numeric(8,4),
    pvtht numeric(12,2), tva numeric(12,2), ecotaxeht numeric(12,2), remisettc numeric(12,2) NOT NULL DEFAULT 0, remiseartttc numeric(12,2) NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS facturemodreg (
    no_facturemodreg bigint PRIMARY KEY, no_facturelien bigint NOT NULL, no_modreg bigint, type_reg text, libelle text, rg numeric(12,2));
CREATE TABLE IF NOT EXISTS ligvtefacture (no_ligvtefacture bigint PRIMARY KEY, no_ligvte bigint NOT NULL, no_facture bigint NOT NULL);
CREATE TABLE IF NOT EXISTS mvtmagasin (no_mvtmagasin bigint PRIMARY KEY, no_magasin bigint, datevaleur date);
CREATE TABLE IF NOT EXISTS mvtmagasinfacture (no_mvtmagasinfacture bigint PRIMARY KEY, no_mvtmagasin bigint NOT NULL, no_facture bigint NOT NULL);
-- Signed grand totals per day (code yyyyMMdd + NUR), per month and per fiscal year (code yyyyMM + NUR); _fac = invoices.
CREATE TABLE IF NOT EXISTS grandtotal (
    no_grandtotal bigint PRIMARY KEY, code_grandtotal bigint NOT NULL UNIQUE, heurecloture timestamp, version bigint NOT NULL DEFAULT 0,
    montantpartaux text NOT NULL DEFAULT '', gt numeric(14,2) NOT NULL DEFAULT 0, gtr numeric(14,2) NOT NULL DEFAULT 0, gtp numeric(16,4) NOT NULL DEFAULT 0, signature text,
    montantpartaux_fac text NOT NULL DEFAULT '', gt_fac numeric(14,2) NOT NULL DEFAULT 0, gtr_fac numeric(14,2) NOT NULL DEFAULT 0,
    gtp_fac numeric(16,4) NOT NULL DEFAULT 0, signature_fac text);
CREATE TABLE IF NOT EXISTS grandtotalperiode (
    no_grandtotalperiode bigint PRIMARY KEY, code_grandtotalperiode bigint NOT NULL UNIQUE, heurecloture timestamp, version bigint NOT NULL DEFAULT 0,
    montantpartaux text NOT NULL DEFAULT '', gt numeric(14,2) NOT NULL DEFAULT 0, gtr numeric(14,2) NOT NULL DEFAULT 0, gtp numeric(16,4) NOT NULL DEFAULT 0, signature text,
    montantpartaux_fac text NOT NULL DEFAULT '', gt_fac numeric(14,2) NOT NULL DEFAULT 0, gtr_fac numeric(14,2) NOT NULL DEFAULT 0,
    gtp_fac numeric(16,4) NOT NULL DEFAULT 0, signature_fac text);
CREATE TABLE IF NOT EXISTS grandtotalperiodeexercice (
    no_grandtotalperiodeexercice bigint PRIMARY KEY, code_grandtotalperiodeexercice bigint NOT NULL UNIQUE, heurecloture timestamp,
    version bigint NOT NULL DEFAULT 0, montantpartaux text NOT NULL DEFAULT '', gt numeric(14,2) NOT NULL DEFAULT 0, gtr numeric(14,2) NOT NULL DEFAULT 0,
    gtp numeric(16,4) NOT NULL DEFAULT 0, signature text, montantpartaux_fac text NOT NULL DEFAULT '', gt_fac numeric(14,2) NOT NULL DEFAULT 0,
    gtr_fac numeric(14,2) NOT NULL DEFAULT 0, gtp_fac numeric(16,4) NOT NULL DEFAULT 0, signature_fac text);
-- upper(code): the grand-total codes compared as text, as the archive (006 InsArchive) does.
CREATE OR REPLACE FUNCTION upper(bigint) RETURNS text AS 'SELECT $1::text' LANGUAGE sql IMMUTABLE;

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
CREATE TABLE IF NOT EXISTS adresses (
    no_adresses bigint PRIMARY KEY, type_adr integer NOT NULL DEFAULT 0, adresse text NOT NULL DEFAULT '', code_postal text NOT NULL DEFAULT '',
    ville text NOT NULL DEFAULT '', no_pays bigint);

-- Views and functions
CREATE OR REPLACE VIEW vterfs AS SELECT no_classification AS no_vterfs, no_classification AS no_sous_famille, no_groupe_taxe, libelle, t_coderef AS code_rfs
    FROM classification WHERE quarantaine = 0;

-- limitmax(v, m): v capped at m.
CREATE OR REPLACE FUNCTION limitmax(anycompatible, anycompatible) RETURNS anycompatible
    AS 'SELECT CASE WHEN $1 > $2 THEN $2 ELSE $1 END' LANGUAGE sql IMMUTABLE;

CREATE OR REPLACE AGGREGATE array_accum (anycompatible) (
    sfunc = array_append,
    stype = anycompatiblearray,
    initcond = '{}'
);

-- sdiv(a, b): safe division, 0 when the divisor is 0 or NULL (averages per day, per year of the 001 charts).
CREATE OR REPLACE FUNCTION sdiv(numeric, numeric) RETURNS numeric
    AS $$ SELECT CASE WHEN $2 IS NULL OR $2 = 0 THEN 0 ELSE $1 / $2 END $$
    LANGUAGE sql IMMUTABLE;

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

-- The campaign list's change watch (ListePublipostage reActivation on entmail.flag).
CREATE OR REPLACE VIEW entmail AS SELECT no_mailing AS no_entmail, libelle, date_exp, date_clo, maj AS flag FROM mailing WHERE quarantaine = 0;
-- Sales of the clients of each campaign (yield reports, joined to entvte by no_entvte).
CREATE OR REPLACE VIEW _view_d_entmail_retours AS
    SELECT cm.no_mailing AS no_entmail, cm.no_membre, lv.no_ligvte, lv.no_entvte, lv.total,
           CASE WHEN b.date_retour IS NOT NULL THEN b.no_bon END AS no_bon_retour
    FROM mailingmembre cm JOIN ligvte lv ON lv.no_membre = cm.no_membre AND lv.quarantaine = 0 LEFT JOIN bon b ON b.no_bon = cm.no_bon;

-- Mobile number in international form (+indicatif) for SMS, NULL if the number is not a mobile (06/07 in France, 04 in Belgium, 10 digits).
CREATE OR REPLACE FUNCTION getValidTelForSms(text, bigint) RETURNS text LANGUAGE sql STABLE AS $$
    SELECT CASE WHEN t ~ CASE ind WHEN '32' THEN '^04[0-9]{8}$' ELSE '^0[67][0-9]{8}$' END THEN '+' || COALESCE(ind, '33') || substr(t, 2)
                WHEN t ~ '^\+[0-9]{10,14}$' THEN t END
    FROM (SELECT regexp_replace(COALESCE($1, ''), '[ .()-]', '', 'g') AS t, (SELECT indicatif FROM pays WHERE no_pays = $2) AS ind) x
$$;
