/*
 * String extensions for case conversion, counting and removing one trailing line break.
 */
using System.Text;

namespace Util {
    public static class StringUtil {
        /// <summary>
        /// 大文字をアンダースコアで区切って小文字にして返す
        /// </summary>
        public static string ConvertToLowerCaseAndUnderscores(this string str) {
            // Each uppercase letter except at index 0 gets an underscore before it: "PlayerName"
            // gives "player_name", and "HPMax" gives "h_p_max".
            StringBuilder sb = new StringBuilder();
            char[] chars = str.ToCharArray();
            for (int i = 0; i < chars.Length; i++) {
                if (char.IsUpper(chars[i])) {
                    if (0 < i) {
                        sb.Append("_");
                    }
                    sb.Append(char.ToLower(chars[i]));
                }
                else {
                    sb.Append(chars[i]);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 指定した文字列を数える
        /// </summary>
        public static int CountChar(this string str, char c) {
            // Counts by the length lost when every c is removed: "banana" with 'a' gives 6 - 3 =
            // 3.
            return str.Length - str.Replace(c.ToString(), "").Length;
        }

        public static int CountStr(this string str, string c) {
            // Replace removes matches left to right without overlap, so "aaa" with "aa" gives (3 -
            // 1) / 2 = 1; an empty c makes Replace throw.
            return (str.Length - str.Replace(c, "").Length) / c.Length;
        }

        /// <summary>
        /// 文字列末尾の改行を消します
        /// </summary>
        public static string RemoveLastLineFeed(this string str) {
            // Checked before "\n" so a CRLF ending loses both characters; only one trailing break
            // is removed, so "a\n\n" becomes "a\n".
            if (str.EndsWith("\r\n")) {
                return str.Substring(0, str.Length - "\r\n".Length);
            }

            if (str.EndsWith("\n")) {
                return str.Substring(0, str.Length - "\n".Length);
            }

            return str;
        }
    }
}
