-- Stand-in for the Oracle server: what Oracle converts implicitly and PostgreSQL 15 with orafce
-- does not. Loaded by stubs/start-db.sh before db/schema.sql.
SET search_path = public, oracle, pg_catalog;

-- A character column compared with a number is compared as a number (Oracle converts the text).
-- VARCHAR takes the TEXT ones: its own would make a VARCHAR compared with a quoted literal ambiguous.
DO $$
DECLARE
    t text;
    n text;
    op record;
BEGIN
    FOREACH t IN ARRAY ARRAY['bpchar', 'text'] LOOP
        FOREACH n IN ARRAY ARRAY['integer', 'numeric'] LOOP
            FOR op IN SELECT * FROM (VALUES ('=', 'eq', '<>'), ('<>', 'ne', '='), ('<', 'lt', '>='), ('>', 'gt', '<='),
                                            ('<=', 'le', '>'), ('>=', 'ge', '<')) AS o(sym, name, neg) LOOP
                EXECUTE format('CREATE FUNCTION oracle_%s_%s_%s(a %s, b %s) RETURNS boolean IMMUTABLE LANGUAGE sql AS ''SELECT a::numeric %s b::numeric''',
                               op.name, t, n, t, n, op.sym);
                EXECUTE format('CREATE FUNCTION oracle_%s_%s_%s(a %s, b %s) RETURNS boolean IMMUTABLE LANGUAGE sql AS ''SELECT a::numeric %s b::numeric''',
                               op.name, n, t, n, t, op.sym);
                EXECUTE format('CREATE OPERATOR %s (LEFTARG = %s, RIGHTARG = %s, FUNCTION = oracle_%s_%s_%s)', op.sym, t, n, op.name, t, n);
                EXECUTE format('CREATE OPERATOR %s (LEFTARG = %s, RIGHTARG = %s, FUNCTION = oracle_%s_%s_%s)', op.sym, n, t, op.name, n, t);
            END LOOP;
        END LOOP;
    END LOOP;
END;
$$;

-- VARCHAR compared with VARCHAR (or a literal or untyped parameter) as text: without these the
-- operators above make "varchar_column = 'x'" ambiguous.
DO $$
DECLARE
    op record;
BEGIN
    FOR op IN SELECT * FROM (VALUES ('=', 'eq'), ('<>', 'ne'), ('<', 'lt'), ('>', 'gt'), ('<=', 'le'), ('>=', 'ge')) AS o(sym, name) LOOP
        EXECUTE format('CREATE FUNCTION oracle_%s_varchar_varchar(a varchar, b varchar) RETURNS boolean IMMUTABLE LANGUAGE sql AS ''SELECT a::text %s b::text''',
                       op.name, op.sym);
        EXECUTE format('CREATE OPERATOR %s (LEFTARG = varchar, RIGHTARG = varchar, FUNCTION = oracle_%s_varchar_varchar)', op.sym, op.name);
    END LOOP;
END;
$$;

-- TO_CHAR of a text is the text.
CREATE FUNCTION to_char(a text) RETURNS text IMMUTABLE LANGUAGE sql AS 'SELECT a';

-- NVL of two character values of different types (VARCHAR column, text expression).
CREATE FUNCTION nvl(a text, b text) RETURNS text IMMUTABLE LANGUAGE sql AS 'SELECT coalesce(a, b)';

-- || treats a NULL part as empty, and an empty result is NULL, as in Oracle.
CREATE FUNCTION oracle_concat(a text, b text) RETURNS text IMMUTABLE LANGUAGE sql
    AS 'SELECT nullif(pg_catalog.textcat(coalesce(a, ''''), coalesce(b, '''')), '''')';
CREATE OPERATOR || (LEFTARG = text, RIGHTARG = text, FUNCTION = oracle_concat);

-- DECODE of a number column against an integer literal, with character results (orafce's DECODE
-- wants the column and the literal of one type).
CREATE FUNCTION decode(a numeric, b integer, c text, d text) RETURNS text IMMUTABLE LANGUAGE sql
    AS 'SELECT CASE WHEN a = b THEN c ELSE d END';

-- TRUNC of a text (a date parameter, bound untyped) is the day of that date.
CREATE FUNCTION trunc(a text) RETURNS timestamp IMMUTABLE LANGUAGE sql AS 'SELECT oracle.trunc(a::timestamp)';
