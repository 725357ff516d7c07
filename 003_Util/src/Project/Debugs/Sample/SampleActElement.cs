/*
 * Shows an ActData's name in a list element and keeps the same data, so that Select can pass it to
 * SampleController's SelectData. SetData has to run before Select, so that there is data to pass.
 */
using Project;
using Util.Layout.Element;
using Util.Singleton;
using Util.UI;
using UnityEngine;

namespace Project.Debugs.Sample
{
    public class SampleActElement : ElementBase<ActData>
    {
        public ActData Data;

        [SerializeField]
        private UnityEngine.UI.Text Name;

        /// <summary>
        /// データ設定
        /// </summary>
        /// <param name="data"></param>
        public override void SetData(ActData data)
        {
            Data = data;

            // The label is set once, from the data given here, and does not follow any later
            // change to data.Name.
            Name.text = data.Name;
        }

        /// <summary>
        /// 選択
        /// </summary>
        public void Select()
        {
            SampleController.Instance.SelectData.SetData(Data);
        }
    }
}
