using System;
using System.Collections.Generic;
using System.Linq;

namespace Util.Arrays
{
    /// <summary>
    /// 配列・リスト関係ユーティリティ
    /// </summary>
    public static class ArrayUtil
    {
        /// <summary> nullか要素が無い時にtrue </summary>
        public static bool IsNullOrEmpty<T>(this ICollection<T> collection)
        {
            return collection == null || collection.Count == 0;
        }

        /// <summary> 全要素を変換した配列を返す </summary>
        public static TOut[] ConvertAll<TIn, TOut>(TIn[] array, Func<TIn, TOut> converter)
        {
            // Array.ConvertAll throws on a null array or converter.
            return Array.ConvertAll(array, new Converter<TIn, TOut>(converter));
        }

        /// <summary> 最後の要素 (LINQのLastより優先される) </summary>
        public static T Last<T>(this List<T> list)
        {
            // An empty list throws ArgumentOutOfRangeException (index -1).
            return list[list.Count - 1];
        }

        /// <summary> ランダムに選んだ1要素 </summary>
        public static T RandomValue<T>(this IEnumerable<T> source)
        {
            var list = source.ToList();
            // The int overload excludes the maximum, so three items give an index from 0 to 2; an
            // empty source throws at list[0].
            return list[UnityEngine.Random.Range(0, list.Count)];
        }
    }
}
