-- AVS stand-in (stubs/AVS): the Oracle functions and the view v$instance that the AVS SQL of
-- 014 Modules/ERP/AVS uses, in the schema oracompat, which stands first in the database's
-- search_path (before pg_catalog), so that SUBSTR and INSTR act as Oracle's do.
CREATE SCHEMA oracompat;

-- NVL(a, b): b where a is NULL (Oracle's empty string is NULL too, see SUBSTR).
CREATE FUNCTION oracompat.nvl(anycompatible, anycompatible) RETURNS anycompatible
    LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2)';

-- SUBSTR(s, start[, length]): start 0 counts as 1, a negative start counts from the end; a length
-- below 1 or an empty result gives NULL.
CREATE FUNCTION oracompat.substr(s text, start integer, len integer) RETURNS text
    LANGUAGE sql IMMUTABLE AS $$
    SELECT CASE WHEN len < 1 THEN NULL ELSE nullif(pg_catalog.substr(s,
        CASE WHEN start = 0 THEN 1 WHEN start < 0 THEN length(s) + start + 1 ELSE start END, len), '') END $$;
CREATE FUNCTION oracompat.substr(s text, start integer) RETURNS text
    LANGUAGE sql IMMUTABLE AS 'SELECT oracompat.substr(s, start, greatest(length(s), 1))';

-- INSTR(s, sub[, start[, nth]]): position of the nth occurrence of sub from start on, else 0.
CREATE FUNCTION oracompat.instr(s text, sub text, start integer, nth integer) RETURNS integer
    LANGUAGE plpgsql IMMUTABLE AS $$
DECLARE
    pos integer := start - 1;
    found integer;
BEGIN
    FOR i IN 1..nth LOOP
        found := strpos(pg_catalog.substr(s, pos + 1), sub);
        IF found = 0 THEN
            RETURN 0;
        END IF;
        pos := pos + found;
    END LOOP;
    RETURN pos;
END $$;
CREATE FUNCTION oracompat.instr(s text, sub text) RETURNS integer
    LANGUAGE sql IMMUTABLE AS 'SELECT oracompat.instr(s, sub, 1, 1)';

-- TO_DATE gives a date with time, as Oracle's DATE.
CREATE FUNCTION oracompat.to_date(s text, fmt text) RETURNS timestamp
    LANGUAGE sql IMMUTABLE AS 'SELECT to_timestamp(s, fmt)::timestamp';

CREATE FUNCTION oracompat.regexp_like(s text, pattern text) RETURNS boolean
    LANGUAGE sql IMMUTABLE AS 'SELECT s ~ pattern';

-- DECODE(e, s1, r1[, s2, r2 ...][, default]): the result of the first search value equal to e
-- (NULL equals NULL), else the default or NULL. One function per number of pairs, with and
-- without default, for the search types numeric and text and the result types numeric, text and
-- timestamp (a number comes back as NUMBER, as from Oracle).
DO $$
DECLARE
    st text;
    rt text;
    args text;
    body text;
BEGIN
    FOREACH st IN ARRAY ARRAY['numeric', 'text'] LOOP
        FOREACH rt IN ARRAY ARRAY['numeric', 'text', 'timestamp'] LOOP
            FOR pairs IN 1..4 LOOP
                args := st;
                body := 'SELECT CASE';
                FOR p IN 1..pairs LOOP
                    args := args || ', ' || st || ', ' || rt;
                    body := body || format(' WHEN $1 IS NOT DISTINCT FROM $%s THEN $%s', 2 * p, 2 * p + 1);
                END LOOP;
                EXECUTE format('CREATE FUNCTION oracompat.decode(%s) RETURNS %s LANGUAGE sql IMMUTABLE AS %L',
                    args, rt, body || ' END');
                EXECUTE format('CREATE FUNCTION oracompat.decode(%s, %s) RETURNS %s LANGUAGE sql IMMUTABLE AS %L',
                    args, rt, rt, body || format(' ELSE $%s END', 2 * pairs + 2));
            END LOOP;
        END LOOP;
    END LOOP;
END $$;

-- The database's version, as Oracle's v$instance shows it.
CREATE VIEW oracompat."v$instance" AS SELECT '19.0.0.0.0'::varchar(17) AS version;
