/*
 * Base for list element components that show one data item of type T through SetData.
 */
using UnityEngine;
namespace Util.Layout.Element
{
    public abstract class ElementBase<T>: MonoBehaviour
    {
        public abstract void SetData( T data );
    }
}
