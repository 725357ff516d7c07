/*
 * Loads Unity Resources assets by path, singly, as an array or keyed by a dictionary, in two
 * styles. The IEnumerator versions are meant to be stepped once per frame: they yield placeholders
 * while any ResourceRequest is pending and end with one final item holding the cast result. The
 * UniTask versions start the same requests, await UniTaskUtil.WaitUntil on their completion with
 * the given token, then cast the assets.
 */
using System.Collections.Generic;
using System.Threading;

using UnityEngine;

using UniRx.Async;

using Util.Arrays;
using Util.Tasks;

namespace Util {
    public static class ResourcesUtil {
        /// <summary>
        /// Iterating to the end leaves the asset in Current; earlier items are default(T), which is
        /// null for Object types, so a null item alone does not mean failure. A path with no
        /// resource also ends with null.
        /// </summary>
        public static IEnumerator<T> LoadAsync<T>(string path) where T : Object { 
            ResourceRequest result = Resources.LoadAsync<T>(path);

            while (!result.isDone) {
                yield return default(T);
            }

            yield return (T) result.asset;
        }

        public static IEnumerator<T[]> LoadAsync<T>(params string[] paths) where T : Object {
            ResourceRequest[] results = new ResourceRequest[paths.Length];

            for (int i = 0; i < results.Length; i++) {
                results[i] = Resources.LoadAsync<T>(paths[i]);
            }

            // Every request is started before this loop so they load together; the loop rechecks
            // them each step and yields null at least once, even if every request has already
            // finished.
            bool isProcessing = true;
            while (isProcessing) {
                isProcessing = false;

                foreach (ResourceRequest result in results) {
                    if (!result.isDone) {
                        isProcessing = true;

                        break;
                    }
                }

                yield return null;
            }

            // Each asset is cast with (T); a request whose asset is null gives a null entry.
            yield return ArrayUtil.ConvertAll(results, result => (T) result.asset);
        }

        /// <summary>
        /// Same as the array form, but results keep the caller's keys; the keys come from a
        /// Dictionary, so loads.Add never meets a duplicate.
        /// </summary>
        public static IEnumerator<Dictionary<TKey, TValue>> LoadAsync<TKey, TValue>(Dictionary<TKey, string> paths) where TValue : Object {
            Dictionary<TKey, ResourceRequest> loads = new Dictionary<TKey, ResourceRequest>();
            Dictionary<TKey, TValue> results = new Dictionary<TKey, TValue>();

            foreach (KeyValuePair<TKey, string> pair in paths) {
                loads.Add(pair.Key, Resources.LoadAsync<TValue>(pair.Value));
            }

            bool isProcessing = true;
            while (isProcessing) {
                isProcessing = false;

                foreach (ResourceRequest result in loads.Values) {
                    if (!result.isDone) {
                        isProcessing = true;

                        break;
                    }
                }

                yield return null;
            }

            // Filled only after every request is done, so each asset read here is final.
            foreach (KeyValuePair<TKey, ResourceRequest> pair in loads) {
                results.Add(pair.Key, (TValue) pair.Value.asset);
            }

            yield return results;
        }

        /// <summary>
        /// Awaits completion instead of yielding frames; what happens on cancellation is decided by
        /// UniTaskUtil.WaitUntil.
        /// </summary>
        public static async UniTask<T> LoadAsync<T>(string path, CancellationTokenSource cancelToken) where T : Object { 
            ResourceRequest result = Resources.LoadAsync<T>(path);

            await UniTaskUtil.WaitUntil(() => result.isDone, cancelToken);

            return (T) result.asset;
        }

        public static async UniTask<T[]> LoadAsync<T>(CancellationTokenSource cancelToken, params string[] paths) where T : Object {
            ResourceRequest[] results = new ResourceRequest[paths.Length];

            for (int i = 0; i < results.Length; i++) {
                results[i] = Resources.LoadAsync<T>(paths[i]);
            }

            // The predicate is true only when no request is pending; with an empty paths array it
            // is true at once.
            await UniTaskUtil.WaitUntil(() => {
                foreach (ResourceRequest result in results) {
                    if (!result.isDone) {
                        return false;
                    }
                }

                return true;
            }, cancelToken);

            return ArrayUtil.ConvertAll(results, result => (T) result.asset);
        }

        public static async UniTask<Dictionary<TKey, TValue>> LoadAsync<TKey, TValue>(Dictionary<TKey, string> paths, CancellationTokenSource cancelToken) where TValue : Object {
            Dictionary<TKey, ResourceRequest> loads = new Dictionary<TKey, ResourceRequest>();
            Dictionary<TKey, TValue> results = new Dictionary<TKey, TValue>();

            foreach (KeyValuePair<TKey, string> pair in paths) {
                loads.Add(pair.Key, Resources.LoadAsync<TValue>(pair.Value));
            }

            await UniTaskUtil.WaitUntil(() => {
                foreach (ResourceRequest result in loads.Values) {
                    if (!result.isDone) {
                        return false;
                    }
                }

                return true;
            }, cancelToken);

            foreach (KeyValuePair<TKey, ResourceRequest> pair in loads) {
                results.Add(pair.Key, (TValue) pair.Value.asset);
            }

            return results;
        }
    }
}
