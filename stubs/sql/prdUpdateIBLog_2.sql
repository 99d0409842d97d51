-- prdUpdateIBLog_2 の定義の見本 (PostgreSQL 用)。
-- 本物の定義 (T-SQL) は FarVision2 のデータベースに付属する。
CREATE PROCEDURE "prdUpdateIBLog_2"()
LANGUAGE plpgsql
AS $$
BEGIN
    INSERT INTO "T_IB_LOGT_PART_559" DEFAULT VALUES;
END
$$;
