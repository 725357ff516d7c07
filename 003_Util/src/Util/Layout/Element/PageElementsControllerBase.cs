/*
 * Shows a list of data one page at a time across a fixed set of element slots, with a "page /
 * total" label and back and next buttons. Show stores the list and the starting page, activates
 * the object, then calls PageChange(0) to draw. PageChange works out the page count, applies a
 * move only if it stays in range, fills or hides each slot and updates the buttons. PageIndex
 * counts from 1, and both Datas and Elements must be set before PageChange runs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Util.Layout.Element
{
    public abstract class PageElementsControllerBase<Element, ElementData> : MonoBehaviour where Element : ElementBase<ElementData> where ElementData : class
    {
        [SerializeField]
        /// <summary>
        /// ページ内に配置する要素
        /// </summary>
        protected Element[] Elements;

        [SerializeField]
        protected Text PageText;
        [SerializeField]
        protected Button Back;
        [SerializeField]
        protected Button Next;

        /// <summary>
        /// ページ内に表示するデータ
        /// </summary>
        public List<ElementData> Datas { get; private set; }

        /// <summary>
        /// 現在表示しているページ番号
        /// </summary>
        public int PageIndex { get; protected set; }


        /// <summary>
        /// 一覧表示
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="pageIndex"></param>
        public void Show(List<ElementData> datas, int pageIndex = 1)
        {
            Datas = datas;
            PageIndex = pageIndex;

            //先にアクティブにして子のAwakeとかに依存する処理を先に走らせる
            gameObject.SetActive(true);

            // An offset of 0 moves nothing and only redraws the page given to Show.
            PageChange(0);
        }

        /// <summary>
        /// ページを動かす
        /// </summary>
        /// <param name="add"></param>
        public void PageChange(int add)
        {
            //最大ページ数
            var maxPageCount = Mathf.CeilToInt(Datas.Count / (float)Elements.Length);

            //PageTextの表示判定
            PageText.gameObject.SetActive(1 < maxPageCount);

            //ページ移動判定
            if (0 < PageIndex + add && PageIndex + add <= maxPageCount)
            {
                // A move is applied only if the target page stays within 1..maxPageCount;
                // otherwise PageIndex is kept. For example, 25 items in 10 slots give maxPageCount
                // 3, so add = +1 from page 3 is ignored.
                PageIndex += add;
            }
            PageText.text = string.Format("{0} / {1}", PageIndex, maxPageCount);

            for (var i = 0; i < Elements.Length; i++)
            {
                // Slot i on page p shows item (p-1)*slots+i. On page 3 of 25 items with 10 slots,
                // slots 0..4 show items 20..24 and slots 5..9 are hidden.
                var dataIndex = (PageIndex-1) * Elements.Length + i;
                if (dataIndex < Datas.Count)
                {
                    Elements[i].gameObject.SetActive(true);
                    Elements[i].SetData(Datas[dataIndex]);
                }
                else
                {
                    Elements[i].gameObject.SetActive(false);
                }
            }

            // With an empty list maxPageCount is 0, so both buttons end up non-interactable.
            Back.interactable = PageIndex > 1;
            Next.interactable = PageIndex < maxPageCount;
        }
    }
}
