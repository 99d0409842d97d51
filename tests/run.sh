#!/usr/bin/env bash
# REGISTERPRD のテスト: 本物のプログラムを mono で起動し、終了コードとメッセージを確かめる。
set -u
cd "$(dirname "$0")/.."
bash stubs/setup.sh || exit 1
project=src/Ralmenix.FarVision2.Usr/RalmenixWindowsService-DLL/Src/REGISTERPRD
dotnet build -v q -nologo "$project/REGISTERPRD.csproj" || exit 1
exe=$project/bin/Debug/net48/REGISTERPRD.exe

work=$(mktemp -d)
trap 'rm -rf "$work"' EXIT
dir=$work/Work/SQL
mkdir -p "$dir" "$work/Empty" "$work/Registry"

sql() {
    PGPASSWORD=farvision PGOPTIONS=--client-min-messages=warning psql -q -h localhost -U farvision -d farvision2 -tAc "$1"
}

# 定義ファイルを書き、プロシージャを消して、まっさらな状態から始める
definition() {
    sql 'DROP PROCEDURE IF EXISTS "prdUpdateIBLog_2"'
    printf '%s' "$1" > "$dir/prdUpdateIBLog_2.sql"
}

passed=0
failed=0
# check 名前 終了コード メッセージ コマンド...
check() {
    local name=$1 code=$2 message=$3 out rc
    shift 3
    out=$("$@" 2>&1)
    rc=$?
    if [ "$rc" = "$code" ] && grep -qF -- "$message" <<< "$out"; then
        passed=$((passed + 1))
        echo "ok   $name"
    else
        failed=$((failed + 1))
        echo "FAIL $name (終了コード $rc)"
        echo "$out"
    fi
}

check "パラメータなし" 255 "パラメータ (プロシージャ定義ファイルパス) を指定して起動してください。" mono "$exe"
check ".SQL を指定" 254 "パラメータには、プロシージャ定義ファイルのパスのみを指定してください。" mono "$exe" "$dir/prdUpdateIBLog_2.SQL"
check "レジストリキーなし" 253 "レジストリ情報の取得に失敗しました。" env MONO_REGISTRY_PATH="$work/Registry" mono "$exe" "$dir"

definition "$(cat stubs/sql/prdUpdateIBLog_2.sql)"
check "登録" 0 "登録確認完了。プロシージャ登録に成功しました。" mono "$exe" "$dir"
check "sys.procedures に登録済" 0 "prdUpdateIBLog_2" sql "SELECT name FROM sys.procedures"
check "登録済" 1 "プロシージャは既に登録済です。" mono "$exe" "$dir"

definition ""
check "空の定義ファイル" 252 "プロシージャファイルの読み込みに失敗しました。" mono "$exe" "$dir"
definition "SELECT 1"
check "3回登録しても見つからない" 251 "プロシージャの登録に失敗しました。" mono "$exe" "$dir"
definition "CREATE PROCEDUR"
check "SQL の構文エラー" 250 "SQLエラーが発生しました" mono "$exe" "$dir"
check "定義ファイルのないフォルダ" 249 "予期しないエラーが発生しました" mono "$exe" "$work/Empty"

echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
