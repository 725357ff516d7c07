using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Util.Coroutines
{
    public static class CoroutineUtil
    {
        /// <summary>
        /// Yields null once per step, so act runs after count frames have passed; a count of zero
        /// or less runs act on the first step.
        /// </summary>
        public static IEnumerator WaitForFrame(int count, Action act)
        {
            for (int i = 0; i < count; i++)
            {
                yield return null;
            }
            act?.Invoke();
        }

        public static IEnumerator WaitForEndOfFrame(int count, Action act)
        {
            for (int i = 0; i < count; i++)
            {
                yield return new WaitForEndOfFrame();
            }
            act?.Invoke();
        }

        public static IEnumerator WaitForSeconds(float second, Action act)
        {
            yield return new WaitForSeconds(second);
            act?.Invoke();
        }

        public static IEnumerator WaitUntil(Func<bool> isEnd, Action act)
        {
            yield return new WaitUntil(isEnd);
            act?.Invoke();
        }

        /// <summary>
        /// The act callbacks inside each wait still fire, so act here runs last, after every wait
        /// has finished in array order.
        /// </summary>
        public static IEnumerator WaitInOrder(Action act,params IEnumerator[] waits)
        {
            foreach (IEnumerator wait in waits)
            {
                // Unity runs a yielded IEnumerator as a nested coroutine, which makes the waits
                // run one after another rather than together.
                yield return wait;
            }
            act?.Invoke();
        }

        public static IEnumerator<T> WaitGeneric<T>(IEnumerator wait)
        {
            // Steps the inner wait by hand and yields default(T) for each step, so the caller sees
            // T-typed values instead of the inner yields.
            while (wait.MoveNext())
            {
                yield return default(T);
            }
            yield return (T)wait.Current;
        }
    }
}
