/*
 * Reads CSV text from Unity Resources and turns it into rows of field strings, with LoadCSVData
 * chaining LoadCSV, SplitRow and SplitColumn. Each loader passes the asset text through
 * StringUtil.RemoveLastLineFeed. Both splitters cut at every separator and then rejoin pieces
 * while the running count of double quotes is odd, so line breaks and commas inside quoted fields
 * survive. Turning a quote check off gives a plain split.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Util
{
    /// <summary>
    /// CSVファイル関係ユーティリティ
    /// </summary>
    public static class CSVUtil
    {
        /// <summary>
        /// CSV文字列の読み込みを行う
        /// </summary>
        /// <param name="path">読み込みパス</param>
        /// <returns>CSVファイルのデータ</returns>
        public static string LoadCSV(string path)
        {
            return StringUtil.RemoveLastLineFeed(Resources.Load<TextAsset>(path).text);
        }

        /// <summary>
        /// CSV文字列の読み込みを行う
        /// </summary>
        /// <param name="path">読み込みパス</param>
        /// <param name="cancelToken">キャンセルトークン</param>
        /// <returns>CSVファイルのデータ</returns>
        public static async Task<string> LoadCSVAsync(string path, CancellationTokenSource cancelToken)
        {
            return StringUtil.RemoveLastLineFeed((await ResourcesUtil.LoadAsync<TextAsset>(path, cancelToken)).text);
        }

        /// <summary>
        /// CSV文字列の読み込みを行う
        /// </summary>
        /// <param name="path">読み込みパス</param>
        /// <returns>CSVファイルのデータ</returns>
        public static IEnumerator<string> LoadCSVAsync(string path)
        {
            // Steps the inner loader and yields null once per step so the calling coroutine waits.
            // The text is yielded as the last element, read from the inner enumerator's Current
            // after it reports completion.
            IEnumerator<TextAsset> asset = ResourcesUtil.LoadAsync<TextAsset>(path);
            while (asset.MoveNext())
            {
                yield return null;
            }
            yield return StringUtil.RemoveLastLineFeed(asset.Current.text);
        }

        /// <summary>
        /// CSVファイルのデータを2次元配列にして読み込み
        /// </summary>
        /// <param name="path">読み込みパス</param>
        /// <param name="isCheckLineFeed">改行コードチェック</param>
        /// <param name="isCheckData">データ内にDelDataが存在するかチェック</param>
        /// <returns>CVSファイルの中身</returns>
        public static List<List<string>> LoadCSVData(string path, bool isCheckLineFeed = true, bool isCheckData = true)
        {
            List<List<string>> data = new List<List<string>>();
            var lines = SplitRow(LoadCSV(path), isCheckLineFeed);
            foreach (var line in lines)
            {
                data.Add(SplitColumn(line, isCheckData));
            }
            return data;
        }

        /// <summary>
        /// 改行コードを判定して文字列を行毎に分ける
        /// </summary>
        /// <param name="csv">文字列</param>
        /// <param name="isCheckLineFeed">改行コードチェック</param>
        /// <returns>分けた文字列</returns>
        public static List<string> SplitRow(string csv, bool isCheckLineFeed = true)
        {
            List<string> ret = new List<string>();
            // "\r\n" is listed before "\n" so a CRLF break is consumed whole, and
            // StringSplitOptions.None keeps blank lines as empty rows.
            string[] rows = csv.Split(new[] { "\r\n", "\n" }, System.StringSplitOptions.None);

            if (isCheckLineFeed)
            {
                string row = "";
                for (int i = 0; i < rows.Length; ++i)
                {
                    row += rows[i];
                    // An odd quote count means a quoted field is still open, so the next physical
                    // line joins this row through "\n". For example, the lines a,"x and y",b
                    // become the single row a,"x\ny",b.
                    if (StringUtil.CountChar(row, '"') % 2 == 0)
                    {
                        ret.Add(row);
                        row = "";
                    }
                    else
                    {
                        row += "\n";
                    }
                }

                // Only a row whose quotes never balanced reaches this point, and it is kept with
                // its trailing "\n".
                if (!string.IsNullOrEmpty(row))
                {
                    ret.Add(row);
                }
            }
            else
            {
                ret = rows.ToList();
            }
            return ret;
        }

        /// <summary>
        /// ,でデータを分ける
        /// </summary>
        /// <param name="row">１行分の文字列</param>
        /// <param name="isCheckData">データ内にDelDataが存在するかチェック</param>
        /// <returns>分けた文字列</returns>
        public static List<string> SplitColumn(string row, bool isCheckData = true)
        {
            List<string> ret = new List<string>();

            string[] pieces = row.Split(',');

            if (isCheckData)
            {
                string field = "";
                for (int i = 0; i < pieces.Length; ++i)
                {
                    field += pieces[i];
                    // Pieces are rejoined with the comma they were split on until the quotes
                    // balance. For 1,"a,b",2 the pieces "a and b" merge into "a,b", which becomes
                    // a,b once the outer quotes are removed.
                    if (StringUtil.CountChar(field, '"') % 2 == 0)
                    {
                        if (field.StartsWith("\"") && field.EndsWith("\""))
                        {
                            field = field.Substring(1, field.Length - 2);
                        }
                        // Doubled quotes stand for one quote, so "say ""hi""" yields say "hi".
                        ret.Add(field.Replace("\"\"", "\""));
                        field = "";
                    }
                    else
                    {
                        field += ",";
                    }
                }
                // A field still unbalanced at the end is added as gathered, with its trailing
                // comma and without quote stripping or unescaping. An empty row still yields one
                // empty field from the loop above.
                if (!string.IsNullOrEmpty(field))
                {
                    ret.Add(field);
                }
            }
            else
            {
                ret = pieces.ToList();
            }

            return ret;
        }
    }
}
