-- Stand-in for the INTEX Oracle database behind the report service: schema INTEX with the tables,
-- and only the columns, that the CAB50 queries name, and the two Oracle functions they call.
-- Chinese text is kept as INTEX keeps it: GB2312 bytes, each stored as the Latin-1 character
-- of that byte.
DROP SCHEMA IF EXISTS intex CASCADE;
CREATE SCHEMA intex;
SET search_path = intex;

CREATE TABLE abpos (
    abpmandant varchar(2), abpaufkrs varchar(2), abpauflfd varchar(4), abpaufpos varchar(3),
    abpaufart varchar(2), abperlkz varchar(1), abpwakz varchar(1), abpart varchar(20),
    abpvar varchar(3), abpfarbe varchar(10), abpsollmenge5 numeric, abpstartdat numeric(8),
    abpenddat numeric(8), abpltvorl varchar(40), abpliefnr varchar(8));
CREATE TABLE abkopf (
    abkaufkrs varchar(2), abkauflfd varchar(4), abkartsb varchar(8), abkaedat numeric(8));
CREATE TABLE abfolge (
    abfmandant varchar(2), abfaufkrs varchar(2), abfauflfd varchar(4), abfaufpos varchar(3),
    abfliefnr varchar(8));
CREATE TABLE abaufm (
    abamandant varchar(2), abaaufkrs varchar(2), abaauflfd varchar(4), abaaufpos varchar(3),
    abaapos varchar(4), abavkaufkrs varchar(2), abavkauflfd varchar(4), abavkaufpos varchar(3));
CREATE TABLE abpr (
    armandant varchar(2), araufkrs varchar(2), arauflfd varchar(4), araufpos varchar(3),
    arafolge varchar(3), arwert numeric);
CREATE TABLE gsdat (
    gsmandant varchar(2), gsart varchar(20), gsvar varchar(3), gsgarnbez varchar(40));
CREATE TABLE gscolor (
    gscmandant varchar(2), gscart varchar(20), gscvar varchar(3), gscfarbe varchar(10),
    gscbez varchar(40));
CREATE TABLE liefdat (
    lsmandant varchar(2), lsliefnr varchar(8), lsname1 varchar(40));
CREATE TABLE hrstamm (
    hrbenid varchar(8), hrnname varchar(40), hrdtelh varchar(20), hrdfax varchar(20));
CREATE TABLE gaauf (
    gamandant varchar(2), gaaufkrs varchar(2), gaauflfd varchar(4), gaaufpos varchar(3),
    gaart varchar(20), gavar varchar(3), gafarbe varchar(10), gakg1 numeric, gakg3 numeric,
    gasa varchar(3));
CREATE TABLE zutei (
    zumandant varchar(2), zuaufkrs varchar(2), zuauflfd varchar(4), zuaufpos varchar(3),
    zuart varchar(20), zuvar varchar(3), zufarbe varchar(10), zusppart varchar(20));
-- Comment texts: type ('AB3' order header, 'ABP' position), key (order or position), line.
CREATE TABLE txtind (
    txtiart varchar(3), txtikey varchar(20), txtipos numeric, txtitext varchar(80));

CREATE FUNCTION to_number(text) RETURNS numeric AS 'SELECT $1::numeric' LANGUAGE sql IMMUTABLE;

-- STRAGG: the distinct values joined with ','.
CREATE FUNCTION stragg_add(text, text) RETURNS text AS $$
    SELECT CASE WHEN $2 IS NULL OR $2 = ANY (string_to_array($1, ',')) THEN $1
                WHEN $1 IS NULL THEN $2
                ELSE $1 || ',' || $2 END
$$ LANGUAGE sql IMMUTABLE;
CREATE AGGREGATE stragg(text) (SFUNC = stragg_add, STYPE = text);
