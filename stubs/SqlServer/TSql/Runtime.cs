// Part of the SQL Server stand-in (T-SQL on PostgreSQL): what the translated SQL relies on inside
// PostgreSQL (T-SQL built-ins, bit/int and string/int conversions, '+' on strings, sys.* and
// INFORMATION_SCHEMA views, the procedure store), and the .NET side of T-SQL values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Npgsql;

namespace SqlServerStandIn.TSql
{
    public static class Runtime
    {
        /// <summary>
        /// In sys.indexes the index_id is the PostgreSQL index oid rather than SQL Server's
        /// per-table number (1 for a clustered index), and the INFORMATION_SCHEMA columns view
        /// gives NULL for character_maximum_length where SQL Server gives the declared length.
        /// </summary>
        const string Setup = @"
SET LOCAL check_function_bodies = off;
CREATE EXTENSION IF NOT EXISTS citext;
CREATE EXTENSION IF NOT EXISTS pgcrypto;
CREATE SCHEMA IF NOT EXISTS sys;
CREATE SCHEMA IF NOT EXISTS tsql_is;
CREATE SEQUENCE IF NOT EXISTS __tsql_rowversion;
CREATE TABLE IF NOT EXISTS __tsql_procs (id serial, name citext PRIMARY KEY, src text NOT NULL, created timestamp DEFAULT localtimestamp);
CREATE TABLE IF NOT EXISTS __tsql_funcs (name citext PRIMARY KEY, kind text NOT NULL, created timestamp DEFAULT localtimestamp);
CREATE TABLE IF NOT EXISTS __tsql_names (lname text PRIMARY KEY, orig text NOT NULL);
CREATE TABLE IF NOT EXISTS __tsql_meta (version text);

-- bit (boolean) takes 0/1 and compares with 0/1; strings convert to numbers ('' to 0), dates and bits as T-SQL does
UPDATE pg_cast SET castcontext = 'a' WHERE castsource = 'int4'::regtype AND casttarget = 'bool'::regtype;
CREATE OR REPLACE FUNCTION __tsql_int(text) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT CASE WHEN btrim($1) = '''' THEN 0 ELSE int4in(textout($1)) END';
DO $$ DECLARE s text; d text; BEGIN
  FOREACH s IN ARRAY ARRAY['text','citext','varchar'] LOOP
    BEGIN EXECUTE format('CREATE CAST (%s AS integer) WITH FUNCTION __tsql_int(text) AS IMPLICIT', s); EXCEPTION WHEN duplicate_object THEN NULL; END;
    FOREACH d IN ARRAY ARRAY['bigint','smallint','numeric','double precision','boolean','timestamp','date','time','uuid'] LOOP
      BEGIN EXECUTE format('CREATE CAST (%s AS %s) WITH INOUT AS ASSIGNMENT', s, d); EXCEPTION WHEN duplicate_object THEN NULL; END;
    END LOOP;
  END LOOP;
END $$;
CREATE OR REPLACE FUNCTION __tsql_beq(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 = ($2 <> 0)';
CREATE OR REPLACE FUNCTION __tsql_bne(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 <> ($2 <> 0)';
CREATE OR REPLACE FUNCTION __tsql_ieq(integer, boolean) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $2 = ($1 <> 0)';
CREATE OR REPLACE FUNCTION __tsql_ine(integer, boolean) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $2 <> ($1 <> 0)';
CREATE OR REPLACE FUNCTION __tsql_tsadd(timestamp, numeric) RETURNS timestamp LANGUAGE sql IMMUTABLE AS 'SELECT $1 + $2 * interval ''1 day''';
CREATE OR REPLACE FUNCTION __tsql_tssub(timestamp, numeric) RETURNS timestamp LANGUAGE sql IMMUTABLE AS 'SELECT $1 - $2 * interval ''1 day''';
DO $$ BEGIN
  CREATE OPERATOR = (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = __tsql_beq, COMMUTATOR = =);
  CREATE OPERATOR <> (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = __tsql_bne, COMMUTATOR = <>);
  CREATE OPERATOR = (LEFTARG = integer, RIGHTARG = boolean, FUNCTION = __tsql_ieq, COMMUTATOR = =);
  CREATE OPERATOR <> (LEFTARG = integer, RIGHTARG = boolean, FUNCTION = __tsql_ine, COMMUTATOR = <>);
  CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);
  CREATE OPERATOR + (LEFTARG = timestamp, RIGHTARG = numeric, FUNCTION = __tsql_tsadd);
  CREATE OPERATOR - (LEFTARG = timestamp, RIGHTARG = numeric, FUNCTION = __tsql_tssub);
EXCEPTION WHEN duplicate_function OR duplicate_object THEN NULL; END $$;

-- a blank string is 1900-01-01 as a datetime, as in T-SQL
CREATE OR REPLACE FUNCTION __tsql_ts(text) RETURNS timestamp LANGUAGE sql STABLE AS 'SELECT CASE WHEN btrim($1) = '''' THEN timestamp ''1900-01-01'' ELSE timestamp_in(textout($1), 0, -1) END';
DO $$ DECLARE s text; BEGIN
  FOREACH s IN ARRAY ARRAY['text','citext','varchar'] LOOP
    EXECUTE format('DROP CAST IF EXISTS (%s AS timestamp)', s);
    EXECUTE format('CREATE CAST (%s AS timestamp) WITH FUNCTION __tsql_ts(text) AS ASSIGNMENT', s);
  END LOOP;
END $$;

CREATE OR REPLACE FUNCTION tsql_isnull(anycompatible, anycompatible) RETURNS anycompatible LANGUAGE sql IMMUTABLE AS 'SELECT COALESCE($1, $2)';
CREATE OR REPLACE FUNCTION tsql_isnull(text, text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT COALESCE($1, $2)';
CREATE OR REPLACE FUNCTION tsql_isnull(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT COALESCE($1, $2 <> 0)';
CREATE OR REPLACE FUNCTION tsql_len(text) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT length(rtrim($1, '' ''))';
CREATE OR REPLACE FUNCTION tsql_len(anynonarray) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT length($1::text)';
CREATE OR REPLACE FUNCTION left(anynonarray, integer) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT left($1::text, $2)';
CREATE OR REPLACE FUNCTION charindex(text, text, integer DEFAULT 1) RETURNS integer LANGUAGE sql IMMUTABLE AS
  'SELECT CASE WHEN coalesce($3, 1) <= 1 THEN strpos(lower($2), lower($1)) ELSE (SELECT CASE WHEN p = 0 THEN 0 ELSE p + $3 - 1 END FROM strpos(lower(substr($2, $3)), lower($1)) p) END';
CREATE OR REPLACE FUNCTION newid() RETURNS uuid LANGUAGE sql VOLATILE AS 'SELECT gen_random_uuid()';
CREATE OR REPLACE FUNCTION replace(uuid, text, text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT replace(upper($1::text), $2, $3)';
CREATE OR REPLACE FUNCTION getdate() RETURNS timestamp LANGUAGE sql STABLE AS 'SELECT statement_timestamp()::timestamp(3)';
CREATE OR REPLACE FUNCTION stuff(text, integer, integer, text) RETURNS text LANGUAGE sql IMMUTABLE AS
  'SELECT CASE WHEN $2 < 1 OR $2 > length($1) + 1 THEN NULL ELSE overlay($1 placing coalesce($4, '''') from $2 for $3) END';
CREATE OR REPLACE FUNCTION tsql_trunc(numeric) RETURNS numeric LANGUAGE sql IMMUTABLE AS 'SELECT trunc($1)';
CREATE OR REPLACE FUNCTION tsql_trunc(double precision) RETURNS double precision LANGUAGE sql IMMUTABLE AS 'SELECT trunc($1)';
CREATE OR REPLACE FUNCTION tsql_trunc(text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT CASE WHEN trim($1) = '''' THEN ''0'' ELSE trim($1) END';
CREATE OR REPLACE FUNCTION tsql_trunc(boolean) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT $1::integer';
CREATE OR REPLACE FUNCTION tsql_trunc(timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT ($1::date - date ''1900-01-01'')';
CREATE OR REPLACE FUNCTION tsql_str(text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT $1';
CREATE OR REPLACE FUNCTION tsql_str(anynonarray) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT $1::text';
CREATE OR REPLACE FUNCTION tsql_str(boolean) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT CASE WHEN $1 THEN ''1'' ELSE ''0'' END';
CREATE OR REPLACE FUNCTION tsql_str(uuid) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT upper($1::text)';
CREATE OR REPLACE FUNCTION tsql_str(bytea) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT convert_from($1, ''UTF8'')';
CREATE OR REPLACE FUNCTION tsql_str(date) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT to_char($1, ''YYYY-MM-DD'')';
CREATE OR REPLACE FUNCTION tsql_str(timestamp) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT tsql_str($1, 0)';
CREATE OR REPLACE FUNCTION tsql_str(text, integer) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT $1';
CREATE OR REPLACE FUNCTION tsql_str(anynonarray, integer) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT tsql_str($1)';
CREATE OR REPLACE FUNCTION tsql_str(date, integer) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT tsql_str($1::timestamp, $2)';
CREATE OR REPLACE FUNCTION tsql_str(time, integer) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT tsql_str(date ''1900-01-01'' + $1, $2)';
CREATE OR REPLACE FUNCTION tsql_str(d timestamp, style integer) RETURNS text LANGUAGE sql IMMUTABLE AS $f$
  SELECT CASE style % 100
    WHEN 0 THEN to_char(d, 'Mon ') || lpad(to_char(d, 'FMDD'), 2) || to_char(d, ' YYYY ') || lpad(to_char(d, 'FMHH12'), 2) || to_char(d, ':MIAM')
    WHEN 9 THEN to_char(d, 'Mon ') || lpad(to_char(d, 'FMDD'), 2) || to_char(d, ' YYYY ') || lpad(to_char(d, 'FMHH12'), 2) || to_char(d, ':MI:SS:MSAM')
    WHEN 1 THEN to_char(d, CASE WHEN style < 100 THEN 'MM/DD/YY' ELSE 'MM/DD/YYYY' END)
    WHEN 2 THEN to_char(d, CASE WHEN style < 100 THEN 'YY.MM.DD' ELSE 'YYYY.MM.DD' END)
    WHEN 3 THEN to_char(d, CASE WHEN style < 100 THEN 'DD/MM/YY' ELSE 'DD/MM/YYYY' END)
    WHEN 4 THEN to_char(d, CASE WHEN style < 100 THEN 'DD.MM.YY' ELSE 'DD.MM.YYYY' END)
    WHEN 5 THEN to_char(d, CASE WHEN style < 100 THEN 'DD-MM-YY' ELSE 'DD-MM-YYYY' END)
    WHEN 6 THEN to_char(d, CASE WHEN style < 100 THEN 'DD Mon YY' ELSE 'DD Mon YYYY' END)
    WHEN 7 THEN to_char(d, CASE WHEN style < 100 THEN 'Mon DD, YY' ELSE 'Mon DD, YYYY' END)
    WHEN 8 THEN to_char(d, 'HH24:MI:SS')
    WHEN 10 THEN to_char(d, CASE WHEN style < 100 THEN 'MM-DD-YY' ELSE 'MM-DD-YYYY' END)
    WHEN 11 THEN to_char(d, CASE WHEN style < 100 THEN 'YY/MM/DD' ELSE 'YYYY/MM/DD' END)
    WHEN 12 THEN to_char(d, CASE WHEN style < 100 THEN 'YYMMDD' ELSE 'YYYYMMDD' END)
    WHEN 13 THEN to_char(d, 'DD Mon YYYY HH24:MI:SS:MS')
    WHEN 14 THEN to_char(d, 'HH24:MI:SS:MS')
    WHEN 20 THEN to_char(d, 'YYYY-MM-DD HH24:MI:SS')
    WHEN 21 THEN to_char(d, 'YYYY-MM-DD HH24:MI:SS.MS')
    WHEN 23 THEN to_char(d, 'YYYY-MM-DD')
    WHEN 24 THEN to_char(d, 'HH24:MI:SS')
    WHEN 26 THEN to_char(d, 'YYYY-MM-DD""T""HH24:MI:SS.MS')
    WHEN 27 THEN to_char(d, 'YYYY-MM-DD""T""HH24:MI:SS.MS')
    ELSE to_char(d, 'YYYY-MM-DD HH24:MI:SS.MS') END $f$;
CREATE OR REPLACE FUNCTION tsql_todate(timestamp, integer) RETURNS timestamp LANGUAGE sql IMMUTABLE AS 'SELECT $1';
CREATE OR REPLACE FUNCTION tsql_todate(s text, style integer) RETURNS timestamp LANGUAGE sql STABLE AS $f$
  SELECT CASE WHEN s IS NULL THEN NULL ELSE to_timestamp(trim(s), CASE style % 100
      WHEN 1 THEN 'MM/DD/YYYY' WHEN 3 THEN 'DD/MM/YYYY' WHEN 4 THEN 'DD.MM.YYYY' WHEN 5 THEN 'DD-MM-YYYY' WHEN 10 THEN 'MM-DD-YYYY'
      WHEN 11 THEN 'YYYY/MM/DD' WHEN 12 THEN 'YYYYMMDD' WHEN 6 THEN 'DD Mon YYYY' WHEN 7 THEN 'Mon DD, YYYY' WHEN 2 THEN 'YYYY.MM.DD'
      ELSE 'YYYY-MM-DD' END || CASE WHEN length(trim(s)) > 11 AND style % 100 NOT IN (6, 7) THEN ' HH24:MI:SS' ELSE '' END)::timestamp END $f$;
CREATE OR REPLACE FUNCTION dateadd(unit text, n numeric, d timestamp) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $f$
  SELECT CASE unit WHEN 'year' THEN d + make_interval(years => trunc(n)::int) WHEN 'quarter' THEN d + make_interval(months => 3 * trunc(n)::int)
    WHEN 'month' THEN d + make_interval(months => trunc(n)::int) WHEN 'week' THEN d + make_interval(days => 7 * trunc(n)::int)
    WHEN 'hour' THEN d + trunc(n) * interval '1 hour' WHEN 'minute' THEN d + trunc(n) * interval '1 minute'
    WHEN 'second' THEN d + trunc(n) * interval '1 second' WHEN 'millisecond' THEN d + trunc(n) * interval '1 millisecond'
    ELSE d + trunc(n) * interval '1 day' END $f$;
CREATE OR REPLACE FUNCTION datediff(unit text, a timestamp, b timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS $f$
  SELECT (CASE unit
    WHEN 'year' THEN extract(year from b) - extract(year from a)
    WHEN 'quarter' THEN (extract(year from b) * 4 + extract(quarter from b)) - (extract(year from a) * 4 + extract(quarter from a))
    WHEN 'month' THEN (extract(year from b) * 12 + extract(month from b)) - (extract(year from a) * 12 + extract(month from a))
    WHEN 'week' THEN ((b::date - extract(dow from b)::int) - (a::date - extract(dow from a)::int)) / 7
    WHEN 'hour' THEN extract(epoch from date_trunc('hour', b) - date_trunc('hour', a)) / 3600
    WHEN 'minute' THEN extract(epoch from date_trunc('minute', b) - date_trunc('minute', a)) / 60
    WHEN 'second' THEN extract(epoch from date_trunc('second', b) - date_trunc('second', a))
    WHEN 'millisecond' THEN extract(epoch from b - a) * 1000
    ELSE b::date - a::date END)::integer $f$;
CREATE OR REPLACE FUNCTION tsql_format(d timestamp, fmt text) RETURNS text LANGUAGE plpgsql IMMUTABLE AS $f$
DECLARE r text := ''; i int := 1; c text; n int;
BEGIN
  WHILE i <= length(fmt) LOOP
    c := substr(fmt, i, 1); n := 1;
    WHILE substr(fmt, i + n, 1) = c LOOP n := n + 1; END LOOP;
    r := r || CASE
      WHEN c = 'y' THEN to_char(d, CASE WHEN n <= 2 THEN 'YY' ELSE 'YYYY' END)
      WHEN c = 'M' THEN to_char(d, CASE n WHEN 1 THEN 'FMMM' WHEN 2 THEN 'MM' WHEN 3 THEN 'Mon' ELSE 'FMMonth' END)
      WHEN c = 'd' THEN to_char(d, CASE n WHEN 1 THEN 'FMDD' WHEN 2 THEN 'DD' WHEN 3 THEN 'Dy' ELSE 'FMDay' END)
      WHEN c = 'H' THEN to_char(d, CASE n WHEN 1 THEN 'FMHH24' ELSE 'HH24' END)
      WHEN c = 'h' THEN to_char(d, CASE n WHEN 1 THEN 'FMHH12' ELSE 'HH12' END)
      WHEN c = 'm' THEN to_char(d, CASE n WHEN 1 THEN 'FMMI' ELSE 'MI' END)
      WHEN c = 's' THEN to_char(d, CASE n WHEN 1 THEN 'FMSS' ELSE 'SS' END)
      WHEN c = 'f' THEN left(to_char(d, 'MS'), n)
      WHEN c = 't' THEN left(to_char(d, 'AM'), n)
      ELSE repeat(c, n) END;
    i := i + n;
  END LOOP;
  RETURN r;
END $f$;
CREATE OR REPLACE FUNCTION encryptbypassphrase(text, text) RETURNS bytea LANGUAGE sql VOLATILE AS 'SELECT pgp_sym_encrypt_bytea(convert_to($2, ''UTF8''), $1)';
CREATE OR REPLACE FUNCTION encryptbypassphrase(text, bytea) RETURNS bytea LANGUAGE sql VOLATILE AS 'SELECT pgp_sym_encrypt_bytea($2, $1)';
CREATE OR REPLACE FUNCTION decryptbypassphrase(text, bytea) RETURNS bytea LANGUAGE plpgsql IMMUTABLE AS
  'BEGIN RETURN pgp_sym_decrypt_bytea($2, $1); EXCEPTION WHEN others THEN RETURN NULL; END';
CREATE OR REPLACE FUNCTION __tsql_rv() RETURNS trigger LANGUAGE plpgsql AS
  'BEGIN NEW := jsonb_populate_record(NEW, jsonb_build_object(TG_ARGV[0], nextval(''__tsql_rowversion''))); RETURN NEW; END';
CREATE OR REPLACE FUNCTION __tsql_name(text) RETURNS citext LANGUAGE sql STABLE AS 'SELECT coalesce((SELECT orig FROM __tsql_names WHERE lname = $1), $1)::citext';
CREATE OR REPLACE FUNCTION object_id(name text, type text DEFAULT NULL) RETURNS integer LANGUAGE plpgsql STABLE AS $f$
DECLARE n text := lower(replace(replace(name, '[', ''), ']', '')); r int;
BEGIN
  n := regexp_replace(n, '^.*\.', '');
  IF left(n, 1) = '#' THEN RETURN (SELECT c.oid::int FROM pg_class c WHERE c.relname = n AND c.relnamespace = pg_my_temp_schema()); END IF;
  SELECT c.oid::int INTO r FROM pg_class c WHERE c.relname = n AND c.relnamespace = 'public'::regnamespace AND c.relkind IN ('r', 'v', 'p');
  IF r IS NULL THEN SELECT 1000000000 + p.id INTO r FROM __tsql_procs p WHERE p.name = n; END IF;
  IF r IS NULL THEN SELECT min(p.oid)::int INTO r FROM pg_proc p WHERE p.proname = n AND p.pronamespace = 'public'::regnamespace; END IF;
  RETURN r;
END $f$;
CREATE OR REPLACE VIEW sys.tables AS SELECT __tsql_name(c.relname::text) AS name, c.oid::int AS object_id, 1 AS schema_id, 'U'::citext AS type,
  'USER_TABLE'::citext AS type_desc, 0 AS parent_object_id FROM pg_class c
  WHERE c.relkind IN ('r', 'p') AND c.relnamespace = 'public'::regnamespace AND c.relname NOT LIKE '\_\_tsql%';
CREATE OR REPLACE VIEW sys.procedures AS SELECT name, 1000000000 + id AS object_id, 1 AS schema_id, 'P'::citext AS type,
  'SQL_STORED_PROCEDURE'::citext AS type_desc, 0 AS parent_object_id, created AS create_date, created AS modify_date FROM __tsql_procs;
CREATE OR REPLACE VIEW sys.columns AS SELECT __tsql_name(a.attname::text) AS name, a.attrelid::int AS object_id, a.attnum::int AS column_id,
  NOT a.attnotnull AS is_nullable, a.attidentity <> '' AS is_identity, format_type(a.atttypid, a.atttypmod)::citext AS type_name
  FROM pg_attribute a JOIN pg_class c ON c.oid = a.attrelid WHERE a.attnum > 0 AND NOT a.attisdropped AND c.relnamespace = 'public'::regnamespace;
CREATE OR REPLACE VIEW sys.indexes AS SELECT ci.relname::citext AS name, i.indrelid::int AS object_id, ci.oid::int AS index_id,
  i.indisprimary AS is_primary_key, i.indisunique AS is_unique FROM pg_index i JOIN pg_class ci ON ci.oid = i.indexrelid
  JOIN pg_class ct ON ct.oid = i.indrelid WHERE ct.relnamespace = 'public'::regnamespace;
CREATE OR REPLACE VIEW tsql_is.columns AS SELECT current_database()::citext AS table_catalog, 'dbo'::citext AS table_schema,
  __tsql_name(c.relname::text) AS table_name, __tsql_name(a.attname::text) AS column_name, a.attnum::int AS ordinal_position,
  (CASE format_type(a.atttypid, NULL) WHEN 'integer' THEN 'int' WHEN 'citext' THEN 'varchar' WHEN 'text' THEN 'varchar' WHEN 'boolean' THEN 'bit'
    WHEN 'timestamp without time zone' THEN 'datetime' WHEN 'double precision' THEN 'float' WHEN 'numeric' THEN 'decimal' WHEN 'uuid' THEN 'uniqueidentifier'
    WHEN 'bytea' THEN 'varbinary' ELSE format_type(a.atttypid, NULL) END)::citext AS data_type,
  (CASE WHEN a.attnotnull THEN 'NO' ELSE 'YES' END)::citext AS is_nullable, NULL::int AS character_maximum_length
  FROM pg_attribute a JOIN pg_class c ON c.oid = a.attrelid WHERE a.attnum > 0 AND NOT a.attisdropped
  AND c.relnamespace = 'public'::regnamespace AND c.relkind IN ('r', 'v', 'p') AND c.relname NOT LIKE '\_\_tsql%';
";
        static readonly object Lock = new object();
        static readonly HashSet<string> Ready = new HashSet<string>();

        static string Version()
        {
            uint h = 2166136261;
            foreach (char c in Setup) h = (h ^ c) * 16777619;
            return "tsql-" + h.ToString("x8");
        }

        /// <summary>Installs the runtime into the database once per version.</summary>
        public static void Ensure(NpgsqlConnection c, string cs)
        {
            lock (Lock)
            {
                if (Ready.Contains(cs)) return;
                string v = Version();
                using (var tx = c.BeginTransaction())
                {
                    new NpgsqlCommand("SELECT pg_advisory_xact_lock(7402160)", c, tx).ExecuteNonQuery();
                    bool have = new NpgsqlCommand("SELECT to_regclass('__tsql_meta') IS NOT NULL", c, tx).ExecuteScalar() is bool b && b
                        && new NpgsqlCommand("SELECT 1 FROM __tsql_meta WHERE version = '" + v + "'", c, tx).ExecuteScalar() != null;
                    if (!have)
                    {
                        new NpgsqlCommand(Setup, c, tx).ExecuteNonQuery();
                        new NpgsqlCommand("DELETE FROM __tsql_meta; INSERT INTO __tsql_meta VALUES ('" + v + "')", c, tx).ExecuteNonQuery();
                    }
                    tx.Commit();
                }
                c.ReloadTypes();
                Ready.Add(cs);
            }
        }

        // ---------- T-SQL values on the .NET side ----------
        static readonly CultureInfo Us = CultureInfo.GetCultureInfo("en-US");
        static readonly string[] DateFormats = { "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-dd", "yyyyMMdd", "yyyyMMdd HH:mm:ss.FFF", "yyyyMMdd HH:mm:ss",
            "M/d/yyyy", "M/d/yyyy H:mm:ss", "M/d/yyyy h:mm:ss tt", "M/d/yyyy H:mm", "M/d/yyyy h:mm tt", "M-d-yyyy", "MMM d yyyy h:mmtt", "MMM d yyyy" };

        public static bool IsString(string t) => t == "char" || t == "nchar" || t == "varchar" || t == "nvarchar" || t == "text" || t == "ntext" || t == "sysname" || t == "xml" || t == "sql_variant";

        public static string PgOf(string t)
        {
            switch (t)
            {
                case "int": case "integer": return "integer";
                case "bigint": return "bigint";
                // tinyint becomes smallint, so a literal typed as tinyint accepts values outside
                // SQL Server's 0 to 255 range, including negative ones.
                case "smallint": case "tinyint": return "smallint";
                case "bit": return "boolean";
                case "decimal": case "numeric": case "money": case "smallmoney": return "numeric";
                case "float": return "double precision";
                case "real": return "real";
                case "date": return "date";
                case "time": return "time";
                case "uniqueidentifier": return "uuid";
                case "binary": case "varbinary": case "image": case "rowversion": case "timestamp": return "bytea";
                // datetime2 is cut to three fractional digits, while SQL Server's datetime2 keeps
                // up to seven by default; datetime keeps whole milliseconds instead of SQL
                // Server's steps of 1/300 second.
                case "datetime": case "smalldatetime": case "datetime2": return "timestamp(3)";
                default: return null;   // strings: untyped literal
            }
        }

        /// <summary>A value as a PostgreSQL literal, typed by its T-SQL declared type.</summary>
        public static string Literal(object v, string type)
        {
            string pg = type == null ? null : PgOf(type);
            if (v == null || v is DBNull) return pg == null ? "NULL" : "NULL::" + pg;
            switch (v)
            {
                case string s: return pg == null ? Translator.Lit(s) : "CAST(" + Translator.Lit(s) + " AS " + pg + ")";
                case bool b: return b ? "TRUE" : "FALSE";
                case int _: case long _: case short _: case byte _: case decimal _:
                {
                    string n = System.Convert.ToString(v, CultureInfo.InvariantCulture);
                    if (pg != null && pg != "integer" && pg != "numeric") return "CAST(" + n + " AS " + pg + ")";
                    return n.StartsWith("-") ? "(" + n + ")" : n;
                }
                case double _: case float _: return "CAST('" + System.Convert.ToString(v, CultureInfo.InvariantCulture) + "' AS double precision)";
                case DateTime d: return "CAST('" + d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "' AS " + (type == "date" ? "date" : "timestamp(3)") + ")";
                case Guid g: return "CAST('" + g + "' AS uuid)";
                case byte[] bytes: return "'\\x" + BitConverter.ToString(bytes).Replace("-", "") + "'::bytea";
                case TimeSpan ts: return "CAST('" + ts.ToString("c", CultureInfo.InvariantCulture) + "' AS time)";
                default: return Translator.Lit(System.Convert.ToString(v, CultureInfo.InvariantCulture));
            }
        }

        /// <summary>T-SQL's conversion to varchar.</summary>
        public static string ToStr(object v)
        {
            switch (v)
            {
                case null: case DBNull _: return null;
                case string s: return s;
                case DateTime d: return d.ToString("MMM", Us) + " " + d.Day.ToString().PadLeft(2) + " " + d.Year + " " + d.ToString("%h", Us).PadLeft(2) + ":" + d.ToString("mmtt", Us);
                case bool b: return b ? "1" : "0";
                case Guid g: return g.ToString().ToUpperInvariant();
                case byte[] bytes: return Encoding.UTF8.GetString(bytes);
                // A float or real goes through Convert.ToString and keeps every digit (1234567
                // gives "1234567"), while SQL Server's default float-to-varchar conversion keeps
                // six significant digits and switches to scientific notation, giving 1.23457e+006.
                default: return System.Convert.ToString(v, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>Converts a value to a declared T-SQL type (assignment to a variable or parameter).</summary>
        public static object Coerce(object v, string type, int len)
        {
            if (v == null || v is DBNull) return null;
            try
            {
                switch (type)
                {
                    case "int": case "integer": case "bigint": case "smallint": case "tinyint":
                    {
                        decimal d;
                        // A string with a fraction or exponent, such as '1.5', is parsed as a
                        // decimal and truncated to 1, where SQL Server fails to convert it to an
                        // integer type; a blank string gives 0, as in SQL Server.
                        if (v is string s) { s = s.Trim(); d = s == "" ? 0 : decimal.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture); }
                        else if (v is bool b) d = b ? 1 : 0;
                        else d = System.Convert.ToDecimal(v, CultureInfo.InvariantCulture);
                        d = decimal.Truncate(d);
                        if (type == "bigint") return (long)d;
                        if (type == "smallint") return (short)d;
                        if (type == "tinyint") return (byte)d;
                        return (int)d;
                    }
                    case "bit":
                        if (v is string bs) { bs = bs.Trim(); return bs.Equals("true", StringComparison.OrdinalIgnoreCase) || (bs != "" && !bs.Equals("false", StringComparison.OrdinalIgnoreCase) && decimal.Parse(bs, CultureInfo.InvariantCulture) != 0); }
                        return v is bool ? v : System.Convert.ToDecimal(v, CultureInfo.InvariantCulture) != 0;
                    case "decimal": case "numeric": case "money": case "smallmoney":
                        return v is string ds ? decimal.Parse(ds.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture) : System.Convert.ToDecimal(v, CultureInfo.InvariantCulture);
                    case "float": case "real":
                        return v is string fs ? double.Parse(fs.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture) : System.Convert.ToDouble(v, CultureInfo.InvariantCulture);
                    case "datetime": case "smalldatetime": case "datetime2": case "date":
                    {
                        DateTime d = v is DateTime dt ? dt : v is string s2 ? ParseDate(s2) : System.Convert.ToDateTime(v, CultureInfo.InvariantCulture);
                        return type == "date" ? d.Date : d;
                    }
                    case "uniqueidentifier": return v is Guid ? v : Guid.Parse(v.ToString());
                    case "varbinary": case "binary": case "image": return v is byte[] ? v : Encoding.UTF8.GetBytes(ToStr(v));
                    default:
                        if (!IsString(type)) return v;
                        string r = ToStr(v);
                        return len > 0 && r.Length > len ? r.Substring(0, len) : r;
                }
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
            {
                // Out-of-range numbers also land here: "300" for a tinyint becomes 300m, the byte
                // cast throws OverflowException, and the caller sees conversion error 245 instead
                // of SQL Server's arithmetic overflow error.
                throw new TsqlError("Conversion failed when converting the value '" + ToStr(v) + "' to data type " + type + ".", 245);
            }
        }

        public static DateTime ParseDate(string s)
        {
            s = s.Trim();
            // Dates are always read with fixed en-US patterns, month before day for 03/04/2020,
            // whatever the session's SET DATEFORMAT or SET LANGUAGE; SQL Server uses those
            // settings to order day and month.
            if (DateTime.TryParseExact(s, DateFormats, Us, DateTimeStyles.AllowWhiteSpaces, out var d)) return d;
            return DateTime.Parse(s, Us);
        }
    }
}
