-- Stand-in for the Oracle server: what Oracle converts implicitly and PostgreSQL 15 with orafce
-- does not. Loaded by stubs/start-db.sh before db/schema.sql.
SET search_path = public, oracle, pg_catalog;

-- A character column compared with a number is compared as a number (Oracle converts the text).
DO $$
DECLARE
    t text;
    n text;
    op record;
BEGIN
    FOREACH t IN ARRAY ARRAY['bpchar', 'varchar', 'text'] LOOP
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

-- TO_CHAR of a text is the text.
CREATE FUNCTION to_char(a text) RETURNS text IMMUTABLE LANGUAGE sql AS 'SELECT a';

-- A VARCHAR compared with VARCHAR, CHAR or an untyped value: the number operators above would
-- otherwise make "varchar = 'text'" ambiguous, since PostgreSQL has no operators of its own on VARCHAR.
DO $$
DECLARE
    t record;
    op record;
BEGIN
    FOR t IN SELECT * FROM (VALUES ('varchar', 'varchar'), ('varchar', 'bpchar'), ('bpchar', 'varchar')) AS a(l, r) LOOP
        FOR op IN SELECT * FROM (VALUES ('=', 'eq'), ('<>', 'ne'), ('<', 'lt'), ('>', 'gt'), ('<=', 'le'), ('>=', 'ge')) AS o(sym, name) LOOP
            EXECUTE format('CREATE FUNCTION oracle_%s_%s_%s(a %s, b %s) RETURNS boolean IMMUTABLE LANGUAGE sql AS ''SELECT a::text %s b::text''',
                           op.name, t.l, t.r, t.l, t.r, op.sym);
            EXECUTE format('CREATE OPERATOR %s (LEFTARG = %s, RIGHTARG = %s, FUNCTION = oracle_%s_%s_%s)', op.sym, t.l, t.r, op.name, t.l, t.r);
        END LOOP;
    END LOOP;
END;
$$;
