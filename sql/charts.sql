-- Charts (001 AnalysesParGraph): what only the charts use. Load after schema.sql and ventes.sql (idempotent).

-- Discount of a sale detail: the charts' revenue is SUM(pvt - remise).
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS remise numeric(12,2) NOT NULL DEFAULT 0;

-- Safe division: 0 when the divisor is 0 or NULL (averages per day, per year of the charts).
CREATE OR REPLACE FUNCTION sdiv(numeric, numeric) RETURNS numeric
    AS $$ SELECT CASE WHEN $2 IS NULL OR $2 = 0 THEN 0 ELSE $1 / $2 END $$
    LANGUAGE sql IMMUTABLE;
