using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Util.Arrays
{
    /// <summary>
    /// 行の配列。[a, b] は b 行目の a 番目
    /// </summary>
    [Serializable]
    public class DualArrayWrapper<T, TArray> : IEnumerable<T> where TArray : ArrayWrapper<T>
    {
        public TArray[] Rows = new TArray[0];

        public T this[int a, int b]
        {
            // The column comes first and the row second: [2, 0] is the third value of the first
            // row. Rows may differ in length.
            get { return Rows[b].Values[a]; }
        }

        public T this[Vector2Int position]
        {
            // x is the index within a row, y the row.
            get { return this[position.x, position.y]; }
        }

        /// <summary> 全行の全要素を行順に返す </summary>
        public IEnumerator<T> GetEnumerator()
        {
            foreach (var row in Rows)
                foreach (var value in row.Values)
                    yield return value;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
