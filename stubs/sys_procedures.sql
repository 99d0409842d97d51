-- SQL Server のカタログ sys.procedures の代用 (PostgreSQL 用)。
-- プログラムが読む列 name だけを、pg_proc のプロシージャから作る。
CREATE SCHEMA IF NOT EXISTS sys;
CREATE OR REPLACE VIEW sys.procedures AS
    SELECT proname::text AS name FROM pg_proc WHERE prokind = 'p';
