/*
 * Saves and loads a string as encrypted text in a file, by default under the app's persistent data
 * folder. Save can encrypt twice, first with a key made from the current time and then with the
 * password, and stamps the file with that time. Load reads the time back from the file's last
 * write time to undo both layers. CryptUtil does each layer with Rijndael, using a key and IV
 * derived from the password, and Base64 so the result can be written as text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

namespace Util.Save
{
    /// <summary>セーブデータのロードとセーブをします。</summary>
    public static class SaveDataUtil
    {
        /// <summary>
        /// セーブデータのパス
        /// </summary>
        public static string SavePath => Application.persistentDataPath + "/SaveData/savedata";

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="data">データ</param>
        /// <param name="password">パスワード</param>
        /// <param name="timeCrypt">複合化時の言及要素の暗号化</param>
        /// <param name="path">場所</param>
        public static void Save( string data, string password, bool timeCrypt = false, string path = null )
        {
            // A null or empty path means SavePath.
            if ( string.IsNullOrEmpty( path ) )
            {
                path = SavePath;
            }
            // Creates the folder on the first save.
            if ( ! Directory.Exists( Path.GetDirectoryName( path ) ) )
            {
                Directory.CreateDirectory( Path.GetDirectoryName( path ) );
            }
            if ( timeCrypt )
            {
                // 秒未満を落とす: 更新日時を秒単位でしか持たないファイルシステムでも同じ鍵に戻せるように
                var time = new DateTime( DateTime.Now.Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond, DateTimeKind.Local );
                // The inner layer uses the formatted time as its password and the outer layer uses
                // the caller's password; after the truncation above, the fff part is always 000.
                File.WriteAllText( path, CryptUtil.EncryptString( CryptUtil.EncryptString( data, time.ToString( "yyyyMMddmmssfff" ) ), password ), System.Text.Encoding.UTF8 );
                // The write time carries the inner key, so the file must keep this timestamp; if
                // it changes, Load derives a different inner key and the data does not come back.
                File.SetLastWriteTime( path, time );
                File.SetLastAccessTime( path, time );
            }
            else
            {
                File.WriteAllText( path, CryptUtil.EncryptString( data, password ), System.Text.Encoding.UTF8 );
            }
        }

        /// <summary>
        /// ロード
        /// </summary>
        /// <param name="password">パスワード</param>
        /// <param name="timeCrypt">複合化時の言及要素の暗号化</param>
        /// <param name="path">場所</param>
        /// <returns>data</returns>
        public static string Load( string password, bool timeCrypt = false, string path = null )
        {
            if ( string.IsNullOrEmpty( path ) )
            {
                path = SavePath;
            }
            // A missing file throws rather than returning null or an empty string.
            if ( ! File.Exists( path ) )
            {
                throw new FileNotFoundException( $"{path}にデータが存在しません" );
            }
            if ( timeCrypt )
            {
                var time = File.GetLastWriteTime( path );
                // Layers come off in reverse order: the password layer first, then the time layer
                // keyed by the file's last write time.
                return CryptUtil.DecryptString( CryptUtil.DecryptString( File.ReadAllText( path, System.Text.Encoding.UTF8 ), password ), time.ToString( "yyyyMMddmmssfff" ) );
            }
            return CryptUtil.DecryptString( File.ReadAllText( path, System.Text.Encoding.UTF8 ), password );
        }
    }
    
    public static class CryptUtil
    {
        /// <summary>暗号化文字列作成</summary>
        /// <param name="sourceString">元の文字列</param>
        /// <param name="password">パスワード</param>
        /// <returns>作成された暗号化文字列</returns>
        public static string EncryptString(string sourceString, string password)
        {
            // RijndaelManaged defaults to a 256-bit key and a 128-bit block, so 32 key bytes and
            // 16 IV bytes are derived.
            var encryptAlg = new RijndaelManaged();
            byte[] key;
            byte[] iv;
            //パスワードから共有キーと初期化ベクタを作成
            generateKeyFromPassword(password, encryptAlg.KeySize, out key, encryptAlg.BlockSize, out iv);
	
            //共有キーと初期化ベクタを設定
            encryptAlg.Key = key;
            encryptAlg.IV = iv;
	
            //文字列をバイト型配列に変換
            var sourceBytes = System.Text.Encoding.UTF8.GetBytes(sourceString);
	
            //対象削除アルゴリズムを基に、暗号化オブジェクトを作成する
            var encryptor = encryptAlg.CreateEncryptor();
	
            //バイト型配列を暗号化する
            var resultBytes = encryptor.TransformFinalBlock(sourceBytes, 0, sourceBytes.Length);
            // Base64 lets the binary ciphertext be written and read as text.
            encryptor.Dispose();
	
            //バイト型配列を文字列に変換して返す
            return Convert.ToBase64String(resultBytes);
        }
	
        ///<summary>復号化文字列作成</summary>
        /// <param name="sourceString">暗号化された文字列</param>
        /// <param name="password">パスワード</param>
        /// <returns>復号化された文字列</returns>
        public static string DecryptString(string sourceString, string password)
        {	
            var encryptAlg = new RijndaelManaged();
            byte[] key;
            byte[] iv;
            //パスワードから共有キーと初期化ベクタを作成
            generateKeyFromPassword(password, encryptAlg.KeySize, out key, encryptAlg.BlockSize, out iv);
	
            //共有キーと初期化ベクタを設定
            encryptAlg.Key = key;
            // Key and IV come from the same derivation as in EncryptString, so only the same
            // password reverses it, and the input must be Base64 produced by EncryptString.
            encryptAlg.IV = iv;
	
            //文字列をバイト型配列に変換する
            var sourceBytes = Convert.FromBase64String(sourceString);
	
            //対象暗号化アルゴリズムを基に、暗号化オブジェクトを作成する
            var decryptor = encryptAlg.CreateDecryptor();
            //バイト型配列を暗号化する
            var resultBytes = decryptor.TransformFinalBlock(sourceBytes, 0, sourceBytes.Length);
            decryptor.Dispose();
            //バイト型配列を文字列に変換して返す
            return System.Text.Encoding.UTF8.GetString(resultBytes);
        }
        /// <summary>
        ///パスワードから共有キーと初期化ベクタを作成 
        /// </summary>
        /// <param name="password">基になるパスワード</param>
        /// <param name="keySize">共有キーのサイズ（ビット）</param>
        /// <param name="key">作成された共有キー</param>
        /// <param name="blockSize">初期化ベクタのサイズ（ビット）</param>
        /// <param name="iv">作成された初期化ベクタ</param>
        /// <param name="iterationCount">操り返し処理の回数</param>
        private static void generateKeyFromPassword(string password, int keySize, out byte[] key, int blockSize, out byte[] iv, int iterationCount = 1000)
        {
            // The salt is a constant, so a given password always derives the same key and IV,
            // which is what lets DecryptString rebuild them.
            var saltBytes = System.Text.Encoding.UTF8.GetBytes("saltは必ず8バイト以上");

            var rfc = new Rfc2898DeriveBytes(password, saltBytes);
            rfc.IterationCount = iterationCount;

            // Both come from one PBKDF2 stream: the first keySize/8 bytes become the key and the
            // next blockSize/8 bytes the IV.
            key = rfc.GetBytes(keySize / 8);
            iv = rfc.GetBytes(blockSize / 8);
        }
    }
}
