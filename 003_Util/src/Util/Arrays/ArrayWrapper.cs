using System;

namespace Util.Arrays
{
    /// <summary>
    /// 配列を1行として保存するための入れ物 (Unityは配列の配列を保存できないため)
    /// </summary>
    [Serializable]
    public class ArrayWrapper<T>
    {
        /// <summary>
        /// Starts empty rather than null, so a new row can be enumerated.
        /// </summary>
        public T[] Values = new T[0];
    }
}
