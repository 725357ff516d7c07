/*
 * Drives a typewriter-style text window. A queue of sentences, each holding rows, is revealed one
 * character at a time as a caller polls DisplayText. The current row of the front sentence is the
 * one shown: DisplayCharacterCount marks how much of it is out, DisplayTextTimer paces the reveal,
 * and AutoNextTimer, started when a row finishes, moves on by calling Next. Next either completes
 * the current row at once or advances to the next row or sentence, and it drops finished sentences
 * unless IsLoop is set. Pause and Restart freeze and resume both timers together.
 */
using System.Linq;
using System.Text;
using System;
using System.Collections.Generic;
using UnityEngine;
using Util.UI.Image;

namespace Util.UI.Texts.TextController
{
    /// <summary>
    /// テキストウィンドウ。
    /// 文字送りもやるし、文章のリンクもやる。
    /// </summary>
    public class TextController : IDisposable
    {
        /// <summary>次の更新時に表示するテキスト。</summary>
        public List<TextSentencesData> TextDataList;
        /// <summary>
        /// The front of the queue; indexing throws on an empty list, so the methods here check
        /// Count before using it.
        /// </summary>
        public TextSentencesData DisplayData
        {
            get { return TextDataList[0]; }
        }
        /// <summary>文字を送る際のフレームの待機数。</summary>
        public int? TextSpeed { get; set; }
        /// <summary> 文章表示になった後に、テキストを自動で送ってくれる時間。</summary>
        public int? AutoNextTime { get; set; }
        /// <summary>
        /// When true, partly revealed text is padded to the row's full length by InsertSpaceText.
        /// </summary>
        public bool IsInsertSpace { get; set; }
        /// <summary>文章が無くなった時にループするかどうか。</summary>
        public bool IsLoop { get; set; }

        /// <summary>現在更新中のテキスト。</summary>
        public int DisplayCharacterCount { get; set; }

        /// <summary>
        /// A null DisplayTextTimer means the row is fully shown or the reveal is off; AutoNextTimer
        /// exists only after a row is complete and AutoNextTime is set.
        /// </summary>
        public Timer DisplayTextTimer { get; set; }
        public Timer AutoNextTimer { get; set; }

        public bool IsPause { get; set; }
        public bool IsDisplay { get { return 0 < TextDataList.Count; } }

        public TextController(List<TextSentencesData> textDataList = null, int? textSpeed = null, int? autoNextTime = null, bool isInsertSpace = false, bool isLoop = false)
        {
            // A null or non-positive speed becomes null, which turns the reveal off so that whole
            // rows show. Example: 0 gives null, and 3 stays 3.
            TextSpeed = 0 < textSpeed ? textSpeed : null;
            AutoNextTime = autoNextTime;
            IsInsertSpace = isInsertSpace;
            IsLoop = isLoop;

            // A reveal starts with one character showing, never zero.
            DisplayCharacterCount = 1;

            if (null == textDataList)
            {
                TextDataList = new List<TextSentencesData>();
            }
            else
            {
                TextDataList = textDataList;
                // A non-empty list starts its reveal at once; the list is kept by reference, not
                // copied.
                if (IsDisplay) { SetDisplayTimer(); }
            }
        }

        public void AddTextData(TextSentencesData textSentencesData)
        {
            TextDataList.Add(textSentencesData);

            // Only the first entry into an empty queue starts a reveal; later entries wait behind
            // the one on screen.
            if (TextDataList.Count == 1)
            {
                SetDisplayTimer();
            }
        }

        public void InsertTextData(TextSentencesData textSentencesData, int index)
        {
            // The index must lie between 0 and Count, as for List.Insert.
            TextDataList.Insert(index, textSentencesData);

            if (TextDataList.Count == 1)
            {
                // The timer reads the front entry, so it is set after inserting.
                SetDisplayTimer();
            }
        }

        private void SetDisplayTimer()
        {
            // No timer is made when the reveal is off or the row has at most one character; with
            // the count at 1, such a row already shows whole.
            if (!TextSpeed.HasValue || 1 >= DisplayData.DisplayData.Text.Length) { return; }

            //出した瞬間に文字が出し切るまで時間がかかるので、戻った時やオプションノリストでそういうのをやるようにした方が良い。
            DisplayTextTimer = new Timer(DateTime.Now, TextSpeed.Value);

            // A timer created during a pause starts paused, so Restart resumes it along with the
            // others.
            if (IsPause) { DisplayTextTimer.Pause(null); }
        }

        public string DisplayText()
        {
            // Null tells the caller that nothing is queued.
            if (TextDataList.Count == 0) { return null; }

            //ポーズ中は何も動かない
            if (IsPause) { return getDisplayText(); }

            //文字送りのタイマーがなかったら。
            if (null == DisplayTextTimer)
            {
                //文字送りの終わっていない。
                if (AutoNextTimer?.CheckElapd() == true)
                {
                    // Cleared before advancing so that it fires only once; a new one is made when
                    // the next row is fully shown.
                    AutoNextTimer = null;
                    return Next();
                }

                // The row is fully shown, or the reveal is off, and no auto-advance is due, so the
                // current text is returned unchanged.
                return getDisplayText();
            }
            //文字送りのタイマーがあった時。
            else
            {
                //前フレームからの経過時間を調べて、規定の時間が経っていたら。
                if (DisplayTextTimer.CheckElapd())
                {
                    // Adds one character per elapsed tick. Example: the row "abc" starts at 1
                    // ("a"), and after two ticks the count reaches 3 and the reveal ends.
                    DisplayCharacterCount++;

                    //今の文字列が全部表示された。
                    if (DisplayCharacterCount == DisplayData.DisplayData.Text.Length)
                    {
                        // Dropping the timer marks the row as done; DisplayText and Next test it
                        // for null to tell typing apart from finished.
                        DisplayTextTimer = null;

                        //オートネクスト有りの処理。
                        if(AutoNextTime.HasValue)
                            AutoNextTimer = new Timer(DateTime.Now, AutoNextTime.Value);
                    }
                }

                return getDisplayText();
            }
        }

        /// <summary>今覗いている文字列の終わりまでの文字を送る。<para>すでにその行の終わりまで表示している時には、次の行への送りをかける。</para></summary>
        /// <returns> 次の場所まで進んだか。</returns>
        public string Next()
        {
            //終わってたら何もしない。
            if (TextDataList.Count == 0) { return null; }

            // A null timer means the row is fully shown, so Next moves on; otherwise the else
            // branch only completes the current row.
            if (DisplayTextTimer == null)
            {
                //最後まで文字を出していた場合。
                if (DisplayData.NextRow())
                {
                    //ループしない場合は、使ったデータから削除する。
                    if (!IsLoop)
                    {
                        // With IsLoop, the finished sentence stays at the front instead of being
                        // removed.
                        TextDataList.RemoveAt(0);
                    }

                    //次のテキストがあり場合。
                    if (0 < TextDataList.Count)
                    {
                        // Each newly shown sentence restarts its reveal from one character.
                        DisplayCharacterCount = 1;
                        SetDisplayTimer();
                        return getDisplayText();
                    }
                    //次のテキストがない場合。
                    else
                    {
                        // The queue is empty, so null is returned and IsDisplay is now false.
                        return null;
                    }
                }
                //文字が最後まで言っていない場合。
                else
                {
                    // NextRow has already moved Index to the next row, so its reveal restarts
                    // here.
                    DisplayCharacterCount = 1;

                    //明示的に次に移動する動き（コントローラーのタップとかをすると文字がバーと表示されるのは少しダサい気がする）。
                    SetDisplayTimer();
                    return getDisplayText();
                }
            }
            else
            {
                // Skipping ahead sets the count to the full length, so getDisplayText returns the
                // whole row.
                DisplayCharacterCount = DisplayData.DisplayData.Text.Length;
                DisplayTextTimer = null;

                //オートネクスト有りの処理（文章が全部出るの表示を終えるとオートネクストが始まるので、文章表示中にオートネクストは始まらない様になっている。）。
                if (AutoNextTime.HasValue)
                    AutoNextTimer = new Timer(DateTime.Now, AutoNextTime.Value);

                return getDisplayText();
            }
        }

        public string Back()
        {
            if (TextDataList.Count == 0) { return null; }

            // Back moves only between rows of the front sentence; at the first row nothing changes
            // and the current text is returned.
            if (0 < DisplayData.Index)
            {
                DisplayCharacterCount = 1;
                DisplayData.Index--;
                DisplayTextTimer = null;

                // Clearing AutoNextTime, not just the timer, keeps auto-advance off until the
                // property is set again.
                AutoNextTime = null;
                AutoNextTimer = null;

                SetDisplayTimer();
            }

            return getDisplayText();
        }

        public void Pause()
        {
            IsPause = true;

            // A timer that does not exist, because the row is done or auto-advance is off, is
            // simply skipped.
            DisplayTextTimer?.Pause(null);
            AutoNextTimer?.Pause(null);
        }

        public void Restart()
        {
            IsPause = false;

            DisplayTextTimer?.Restart(null);
            AutoNextTimer?.Restart(null);
        }

        public void Dispose()
        {
            DisplayTextTimer = null;
            AutoNextTimer = null;

            // A new list replaces the old one rather than clearing it, so a list passed to the
            // constructor stays intact; afterwards DisplayText returns null.
            TextDataList = new List<TextSentencesData>();
        }

        private string getDisplayText()
        {
            // Null or empty row text yields an empty string before Substring is reached.
            if (string.IsNullOrEmpty(DisplayData.DisplayData.Text)) { return ""; }

            // Text is cut only while a reveal is running; once the count equals the length, or
            // with the reveal off, the whole row is returned.
            if (TextSpeed.HasValue && DisplayData.DisplayData.Text.Length != DisplayCharacterCount)
            {
                return InsertSpaceText(DisplayData.DisplayData.Text.Substring(0, DisplayCharacterCount));
            }
            else
            {
                return DisplayData.DisplayData.Text;
            }
        }
        
        /// <summary> 文字数文のスペースを補う。 </summary>
        private string InsertSpaceText(string text)
        {
            // Padding keeps the partial string at the final row's length and line breaks, so the
            // text does not reflow as characters appear.
            if (!IsInsertSpace) { return text; }

            var sb = new StringBuilder(DisplayData.DisplayData.Text.Length);
            sb.Append(text);
            // Example: the row "ab\ncd" with "ab" revealed becomes "ab", then "\n", then two
            // padding spaces, keeping the five-character shape.
            for (int i = text.Length; i < DisplayData.DisplayData.Text.Length; i++)
            {
                switch (DisplayData.DisplayData.Text.Substring(i, 1))
                {
                    //改行の場合は改行を挿入
                    case "\n": sb.Append("\n"); break;

                    // Each hidden non-newline character is replaced by a full-width space.
                    default: sb.Append("　"); break;
                }
            }

            return sb.ToString();
        }

        /// <summary> 文法がおかしくなるのを防ぐ。 </summary>
        private string getRepairText(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            value = value.Replace("<br>", "\r\n");

            if (8 < value.Length)
            {
                //閉じタグで終了してたらそのまま。
                if ("</color>".Equals(value.Substring(value.Length - 8)))
                {
                    return value;
                }

                int startWordCount = getWordCount(value, "<color=");
                int endWordCount = getWordCount(value, "</color>");
                //開始タグと終了タグの数が合ってたら。
                if (startWordCount == endWordCount)
                {
                    //最後にタグの先頭が入ってたら外す。
                    string subWord = compareLastWord(value, "<color=");
                    if (!string.IsNullOrEmpty(subWord))
                    {
                        return value.Substring(0, value.Length - subWord.Length);
                    }
                    //</color>で終わる終了タグになってたら外す。
                    else
                    {
                        if (7 < value.Length)
                        {
                            int subIndex = value.IndexOf("<color=", value.Length - (0 < value.Length - 19 ? 19 : value.Length));
                            if (0 < subIndex)
                            {
                                return value.Substring(0, subIndex);
                            }
                            return value;
                        }
                        return value;
                    }
                }
                //開始タグと終了タグの数が合ってない場合
                else
                {
                    //タグを開き切る前に処理が切れていた場合は、開き切るまでの部分を消す。
                    //<color=#FF0000FF>この場
                    //   ↑で文字列が切れてると、正しく<>をつける機能がないので、起動しない。
                    //</color>
                    int subIndex = value.IndexOf("<color=", value.Length - (0 < value.Length - 19 ? 19 : value.Length));
                    if (0 < subIndex)
                    {
                        //タグを開き切ってたら、そのまま足してあげる。
                        if (0 < value.IndexOf(">", subIndex))
                        {
                            string lastWord = compareLastWord(value, "</color>");
                            return value + "</color>".Substring(lastWord.Length);
                        }
                        //文字列が途中で終わってる場合。
                        else
                        {
                            return value.Substring(0, subIndex);
                        }
                    }
                    //6文字までで終わってる場合。
                    else
                    {
                        //文字列が7文字に満たなくて、途中で終わってる場合は、消してあげる。
                        if(subIndex == 0 && value.IndexOf(">", 7) < 0)
                        {
                            return string.Empty;
                        }
                        //<color
                        string lastWord = compareLastWord(value, "</color>");
                        return value + "</color>".Substring(lastWord.Length);
                    }
                }
            }
            //7文字以内で終わってたら、もう消す（7文字以内で終わってたら、面倒なので。）
            else
            {
                //tがかけてる場合
                string subTop = compareTopWord(value, "<color=");
                if (!string.IsNullOrEmpty(subTop))
                {
                    return string.Empty;
                }
                return value;
            }
        }

        private int getWordCount(string value, string word)
        {
            int count = 0;
            for (int i = value.IndexOf(word); -1 < i; i = value.IndexOf(word, i + 1))
            {
                count++;
            }

            return count;
        }

        /// <summary> 文字列が出力文字列の先頭から始まっている場合に続いている文字を調べ、被っている文字を出力する。 </summary>
        private string compareTopWord(string value, string word)
        {
            for (int i = 0; i < word.Length && i < value.Length; i++)
            {
                string subWord = value.Substring(i, (value.Length - i) < word.Length ? value.Length - i : word.Length);
                if (subWord.Equals(word.Substring(0, subWord.Length)))
                {
                    return subWord;
                }
            }
            return string.Empty;
        }

        /// <summary> 文字が出力文字列の最後まで伸びている時に被っている文字を出力する。 </summary>
        private string compareLastWord(string value, string word)
        {
            for (int i = 0; i < word.Length && i < value.Length; i++)
            {
                string subWord = value.Substring(value.Length - i - 1);
                if (subWord.Equals(word.Substring(0, i + 1)))
                {
                    return subWord;
                }
            }
            return string.Empty;
        }
    }
}
