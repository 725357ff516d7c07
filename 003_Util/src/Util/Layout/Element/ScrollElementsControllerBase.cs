/*
 * Displays a data list that may be long by reusing a fixed pool of DrawElements element objects
 * under the PageManager object, showing the window that starts at PageManager.Offset. InitLoad
 * runs the subclass's SetElementDatas coroutine to fill the list, while InitSetDatas takes a list
 * that is already built. Both paths build the pool once, draw, show the container and enable the
 * component. After that, Update redraws whenever the offset or the data count differs from what
 * was last drawn, and OnEnable redraws on reactivation. IsInited guards both the pool build and
 * the redraws.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Util.Layout.Element
{
    public abstract class ScrollElementsControllerBase<Element, ElementData> : MonoBehaviour where Element : ElementBase<ElementData>
    {
        [SerializeField]
        protected GameObject ElementPrefab;
        /// <summary>
        /// The pool lives directly under the PageManager's own transform.
        /// </summary>
        protected Transform DeployTo
        {
            get
            {
                return PageManager.transform;
            }
        }
        /// <summary>
        /// Offset used by the last redraw; Update compares the current offset against it.
        /// </summary>
        protected int OldOffset = 0;

        public int DrawElements;
        [SerializeField]
        protected ScrollAutoPageBase PageManager;

        protected bool IsInited = false;
        protected List<Element> Elements;
        public List<ElementData> ElementDatas { get; protected set; }

        protected virtual void Update()
        {
            // A change in ElementDatas.Count also triggers a redraw, because VisibleUpdate writes
            // the count into PageManager.ContentsCount.
            if (IsInited && (OldOffset != PageManager.Offset || PageManager.ContentsCount != ElementDatas.Count))
            {
                VisibleUpdate();
            }
        }

        protected virtual void OnEnable()
        {
            if (IsInited)
            {
                VisibleUpdate();
            }
        }

        public virtual void VisibleUpdate()
        {
            // The count is written back first, so the next Update sees equal values and redraws
            // only after a real change.
            PageManager.ContentsCount = ElementDatas.Count;
            OldOffset = PageManager.Offset;
            for (int i = 0; i < Elements.Count; i++)
            {
                // With 12 items, offset 8 and 5 slots, slots 0..3 show items 8..11 and slot 4 is
                // hidden.
                if (ElementDatas.Count <= i + OldOffset)
                {
                    Elements[i].gameObject.SetActive(false);
                    continue;
                }
                Elements[i].gameObject.SetActive(true);
                Elements[i].SetData(ElementDatas[i + OldOffset]);
            }
        }

        void InitElement()
        {
            if (!IsInited)
            {
                Elements = new List<Element>();
                // Existing children are reused only when their number equals DrawElements exactly.
                // Otherwise all of them are destroyed and DrawElements fresh copies of
                // ElementPrefab are made. Unity's Destroy takes effect at the end of the frame.
                if (DeployTo.childCount == DrawElements)
                {
                    foreach (Transform element in DeployTo)
                    {
                        Elements.Add(element.GetComponent<Element>());
                    }
                }
                else
                {
                    foreach (Transform element in DeployTo)
                    {
                        Destroy(element.gameObject);
                    }
                    for (var i = 0; i < DrawElements; i++)
                    {
                        var ElementObj = Instantiate(ElementPrefab, DeployTo);
                        Elements.Add(ElementObj.GetComponent<Element>());
                    }
                }
                IsInited = true;
            }
        }

        public void InitLoad()
        {
            StartCoroutine(InitAsync());
        }
        public void InitLoad(System.Action OnComplete)
        {
            StartCoroutine(InitAsync(OnComplete));
        }

        /// <summary>
        /// Order: reset the list, wait a frame, hide the container, wait another frame, run the
        /// subclass loader, then build the pool, draw and show the container.
        /// </summary>
        IEnumerator InitAsync(System.Action OnComplete = null)
        {
            ElementDatas = new List<ElementData>();
            yield return null;
            // The container stays hidden until the data is loaded and first drawn.
            DeployTo.gameObject.SetActive(false);
            yield return null;
            yield return SetElementDatas();
            InitElement();
            VisibleUpdate();
            DeployTo.gameObject.SetActive(true);
            // Enabling starts the Update polling. If the component was disabled, this also fires
            // OnEnable, which redraws again now that IsInited is true.
            enabled = true;
            OnComplete?.Invoke();
        }

        /// <summary>
        /// Subclasses fill ElementDatas here; it is already a new empty list when this runs.
        /// </summary>
        protected abstract IEnumerator SetElementDatas();

        /// <summary>
        /// Runs synchronously with no frame waits. The list is kept by reference, so later changes
        /// to its count are picked up by Update.
        /// </summary>
        public void InitSetDatas(List<ElementData> ElementDatas)
        {
            this.ElementDatas = ElementDatas;
            InitElement();
            VisibleUpdate();
            DeployTo.gameObject.SetActive(true);
            enabled = true;
        }
    }
}
