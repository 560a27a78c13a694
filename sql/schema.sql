-- Polaris database: the tables, indexes and functions the RepDaemon jobs read and write (plainest working form).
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
    no_magasin bigint,
    no_groupe_magasins bigint,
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
    code_magasin varchar(16) NOT NULL,
    nom varchar(64) NOT NULL DEFAULT '',
    ville varchar(64) NOT NULL DEFAULT '',
    t_nomsociete varchar(64) NOT NULL DEFAULT '',
    t_symbole varchar(8) NOT NULL DEFAULT '',
    mail1 varchar(128) NOT NULL DEFAULT '',
    code_depot bigint,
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
    libelle varchar(64) NOT NULL DEFAULT '',
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS critmod (
    no_critmod bigint PRIMARY KEY,
    no_modele bigint,
    libelle varchar(64) NOT NULL DEFAULT '',
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS libtaille (
    no_libtaille bigint PRIMARY KEY,
    libelle varchar(16) NOT NULL DEFAULT '',
    ordre integer NOT NULL DEFAULT 0,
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
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS entcde (
    no_entcde bigint PRIMARY KEY,
    no_magasin bigint,
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS ligcde (
    no_ligcde bigint PRIMARY KEY,
    no_entcde bigint NOT NULL,
    date_liv date
);

CREATE TABLE IF NOT EXISTS detcde (
    no_detcde bigint PRIMARY KEY,
    no_ligcde bigint NOT NULL,
    no_article bigint NOT NULL,
    qt_cde numeric(12,3) NOT NULL DEFAULT 0,
    qt_liv numeric(12,3) NOT NULL DEFAULT 0,
    qt_ann numeric(12,3) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS code (
    no_code bigint PRIMARY KEY,
    code varchar(32),
    type integer NOT NULL DEFAULT 0
);
CREATE UNIQUE INDEX IF NOT EXISTS code_code_type ON code (code, type);
COMMENT ON INDEX code_code_type IS 'RenviNex.ControlCle.K_Ean_Type';

CREATE TABLE IF NOT EXISTS critcode (
    no_critcode bigint PRIMARY KEY,
    no_code bigint NOT NULL,
    no_critmod bigint,
    no_libtaille bigint
);

CREATE TABLE IF NOT EXISTS codecarte (
    no_codecarte bigint PRIMARY KEY,
    no_code bigint NOT NULL
);

CREATE TABLE IF NOT EXISTS bon (
    no_bon bigint PRIMARY KEY,
    no_code bigint,
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS vendeur (
    no_vendeur bigint PRIMARY KEY,
    no_code bigint,
    code_vendeur varchar(16) NOT NULL DEFAULT '',
    nom varchar(64) NOT NULL DEFAULT '',
    prenom varchar(64) NOT NULL DEFAULT '',
    quarantaine integer NOT NULL DEFAULT 0
);

-- Functions
-- limitmax(v, m): v capped at m.
CREATE OR REPLACE FUNCTION limitmax(anycompatible, anycompatible) RETURNS anycompatible
    AS 'SELECT CASE WHEN $1 > $2 THEN $2 ELSE $1 END' LANGUAGE sql IMMUTABLE;

CREATE OR REPLACE AGGREGATE array_accum (anycompatible) (
    sfunc = array_append,
    stype = anycompatiblearray,
    initcond = '{}'
);
