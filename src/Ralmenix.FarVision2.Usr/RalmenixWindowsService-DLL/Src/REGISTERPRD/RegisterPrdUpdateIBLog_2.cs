/*
 * Registers a stored procedure in a SQL Server database through ODBC if it is not there yet, and
 * reports the outcome as the process exit code. Main takes a folder path argument and builds the
 * script path from it. It then calls getDBAccessInfo, which fills the static DSN, user and
 * password fields from the local machine registry, so that call must succeed before any connection
 * is built. With the connection open, Main queries sys.procedures by name and stops early if a row
 * comes back; otherwise it reads the script and runs it, checking again after each run. Progress
 * and failures go to the console with the password masked.
 */
using System;
using System.Data.Odbc;
using System.IO;
using Microsoft.Win32;

/// <summary>
/// 機能名    : REGISTERPRD.csproj
/// ソース名  : RegisterPrdUpdateIBLog_2.cs
/// バージョン: 1.0.0
/// 概要      : T_IB_LOGT_PART_559テーブルの追加を処理する「prdUpdateIBLog_2」プロシージャを
/// 　　　　　　FarVision２のデータベースに登録するプログラム
/// </summary>
namespace REGISTERPRD {
    public class RegisterPrdUpdateIBLog_2 {
        // レジストリキー
        private static readonly string DB_MANAGER_REG_KEY = "SOFTWARE\\FFC\\BarrierFrame";
        private static readonly string DB_DSN_NAME_VALUE_KEY = "DSNName";
        private static readonly string DB_USER_ID_VALUE_KEY = "DBUserID";
        private static readonly string DB_PASSWORD_VALUE_KEY = "DBPWD";

        private static readonly string PROCEDURE_NAME = "prdUpdateIBLog_2";
        private static readonly string CHECK_PROCEDURE_QUERY = "SELECT name FROM sys.procedures WHERE name = ?";

        /// <summary>
        /// getDBAccessInfo sets these fields and Main reads them to build the connection string.
        /// </summary>
        private static string dsnName = null;
        private static string userId = null;
        private static string password = null;
        private static string procedureFilePath = null;

        /**
         * プロシージャを登録する
         * @args 起動パラメータ (プロシージャ定義ファイルパス)
         * @return int プロシージャ登録結果
         *             　0  : プロシージャ登録成功
         *             1    : プロシージャが登録済
         *             -1   : パラメータ未指定
         *             -2   : プロシージャファイルパス指定エラー
         *             -3   : DB接続情報取得失敗
         *             -4   : プロシージャファイルの読み込みエラー
         *             -5   : プロシージャ登録失敗
         *             -6   ： SQLエラー
         *             -7   ： 予期しないエラー
         */
        private static int Main(string[] args) {
            // 起動パラメータチェック
            if (args == null || args.Length == 0) {
                Console.WriteLine("パラメータ (プロシージャ定義ファイルパス) を指定して起動してください。");
                return -1;
            }

            procedureFilePath = args[0];

            // 起動パラメータのフォーマットチェック
            if (procedureFilePath.ToLower().EndsWith(".sql")) {
                Console.WriteLine("パラメータには、プロシージャ定義ファイルのパスのみを指定してください。");
                return -2;
            }

            // 起動パラメータにファイル名を結合する
            // 例：「"" + "\" + "prdUpdateIBLog_2" + ".sql"」
            procedureFilePath = procedureFilePath + Path.DirectorySeparatorChar + PROCEDURE_NAME + ".sql";

            Console.WriteLine("prdUpdateIBLog_2を登録します。");
            Console.WriteLine("プロシージャ定義ファイルのパス : " +  ((procedureFilePath != null) ? procedureFilePath : "null" ));

            // DB接続情報取得
            if (!getDBAccessInfo()) {
                return -3;
            }

            // ODBCの接続文字列を作成
            OdbcConnectionStringBuilder odbcConnectionStringBuilder
                = new OdbcConnectionStringBuilder {
                    Dsn = dsnName
                    , ["UID"] = userId
                    , ["PWD"] = password
                };
            Console.WriteLine("ODBC接続文字列 : Dsn=" + dsnName + ";UID=" + userId + ";PWD=****");

            try {
                // 接続
                using (OdbcConnection connection = new OdbcConnection(odbcConnectionStringBuilder.ToString())) {
                    connection.Open();

                    // 登録済みチェック SQL（登録済みの場合、処理を正常終了する。）
                    using (OdbcCommand command = new OdbcCommand(CHECK_PROCEDURE_QUERY, connection)) {
                        // パラメータを追加
                        command.Parameters.AddWithValue("@name", PROCEDURE_NAME);

                        // 結果を取得
                        object result = command.ExecuteScalar();

                        Console.WriteLine("プロシージャ登録確認。");
                        if (result != null) {
                            Console.WriteLine("プロシージャは既に登録済です。");
                            return 1;
                        }
                    }

                    // 未登録時登録処理
                    Console.WriteLine("プロシージャを確認できませんでした。登録を行います。");

                    // 登録SQL（パラメータで指定したフォルダにあるprdUpdateIBLog_2.sqlを読み込む。）
                    string query = File.ReadAllText(procedureFilePath);

                    // 読み込み不可
                    if (query == null || query.Length <= 0) {
                        Console.WriteLine("プロシージャファイルの読み込みに失敗しました。");
                        return -4;
                    }

                    // 繰り返し、登録処理を実行
                    for (int index = 0; index < 3; index++) {
                        using (OdbcCommand command = new OdbcCommand(query, connection)) {
                            command.ExecuteNonQuery();
                            Console.WriteLine("プロシージャ登録 : " + (index + 1) + "回目");
                        }

                        // プロシージャ登録確認
                        using (OdbcCommand commandCheck = new OdbcCommand(CHECK_PROCEDURE_QUERY, connection)) {
                            // パラメータを追加
                            commandCheck.Parameters.AddWithValue("@name", PROCEDURE_NAME);
                            object result = commandCheck.ExecuteScalar();
                            Console.WriteLine("プロシージャ登録確認 : " + (index + 1) + "回目");
                            if (result != null) {
                                Console.WriteLine("登録確認完了。プロシージャ登録に成功しました。");
                                break;
                            }
                        }

                        // プロシージャ登録が失敗した場合、処理を異常終了する。
                        if (index == 2) {
                            Console.WriteLine("プロシージャの登録に失敗しました。");
                            return -5;
                        }
                    }
                }
                Console.WriteLine("プロシージャ登録処理を終了します。");
            }
            // SQL例外
            catch (OdbcException sqlExc) {
                Console.WriteLine("SQLエラーが発生しました : " + sqlExc.Message);
                return -6;
            }
            // 予期しない例外
            catch (Exception exc) {
                Console.WriteLine("予期しないエラーが発生しました : " + exc.Message);
                return -7;
            }
            return 0;
        }

        /**
         * DSNName、UserId、Passwordの取得
         * @return 結果
         */
        private static bool getDBAccessInfo() {
            // OpenSubKey returns null when the key does not exist, which sends control to the else
            // branch. Values are read in the order DSN, user, password, and the first missing or
            // empty one ends the method with later fields left unset.
            RegistryKey registry = Registry.LocalMachine.OpenSubKey(DB_MANAGER_REG_KEY);

            if (registry != null) {
                dsnName = (string)registry.GetValue(DB_DSN_NAME_VALUE_KEY);
                if (dsnName == null || dsnName.Length <= 0) {
                    Console.WriteLine("レジストリ情報 (dsnName) の取得に失敗しました。");
                    return false;
                }

                userId = (string)registry.GetValue(DB_USER_ID_VALUE_KEY);
                if (userId == null || userId.Length <= 0) {
                    Console.WriteLine("レジストリ情報 (userId) の取得に失敗しました。");
                    return false;
                }

                password = (string)registry.GetValue(DB_PASSWORD_VALUE_KEY);
                if (password == null || password.Length <= 0) {
                    Console.WriteLine("レジストリ情報 (password) の取得に失敗しました。");
                    return false;
                }
            } else {
                Console.WriteLine("レジストリ情報の取得に失敗しました。");
                return false;
            }

            Console.WriteLine("レジストリ情報 : DSNName = " + dsnName + ", UserId = " + userId + ", Password = ****");
            return true;
        }
    }
}
