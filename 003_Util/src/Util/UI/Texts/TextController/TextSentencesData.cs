/*
 * Holds one sentence as an ordered list of rows, and Index marks the row on display. NextRow
 * either advances Index or, at the last row, invokes TextWindowCloseAction and reports the end,
 * which TextController uses to drop the sentence or keep it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Util.UI.Image;

namespace Util.UI.Texts.TextController
{
    public class TextSentencesData
    {
        public List<TextRowData> TextRowDataList { get; set; }

        public TextRowData DisplayData
        {
            // Index is not range-checked, so a value outside the list makes this getter throw.
            get { return TextRowDataList[Index]; }
        }
        
        public Action TextWindowCloseAction { get; set; }
        
        /// <summary>
        /// Starts at 0; TextController moves it with NextRow and also decrements it directly in
        /// Back.
        /// </summary>
        public int Index { get; set; }

        public TextSentencesData(string[] textRowArray, SpriteColor[] spriteColorArray = null, Action textWindowCloseAction = null)
        {
            TextRowDataList = new List<TextRowData>();
            TextWindowCloseAction = textWindowCloseAction;

            // Every row receives the same spriteColorArray reference, not a copy of it.
            foreach (var textRow in textRowArray)
                TextRowDataList.Add(new TextRowData(textRow, spriteColorArray));
        }
        public TextSentencesData(List<TextRowData> textRowDataList, Action textWindowCloseAction = null)
        {
            TextRowDataList = textRowDataList;
            TextWindowCloseAction = textWindowCloseAction;
        }

        /// <summary> 最終行ならtrueを、そうでない時にはfalseを返す。 </summary>
        public bool NextRow()
        {
            // Example: with 3 rows, calls from Index 0 and 1 advance the index and return false;
            // the call at Index 2 runs the close action, returns true and leaves Index at 2.
            if(Index + 1 < TextRowDataList.Count)
            {
                Index++;
                return false;
            }
            else
            {
                //イベントの終了を伝えるために終了する。
                if (null != TextWindowCloseAction) { TextWindowCloseAction(); }

                return true;
            }
        }
    }
}
