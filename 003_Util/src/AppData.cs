/*
 * Singleton that holds the master tables, each read from CSV by its own Load method. Every loader
 * works only while its dictionary is empty, so later calls reuse the loaded data. Initialize
 * starts an NTP lookup through TaskController and a social sign-in, and both write their results
 * back through callbacks. It also registers a scene-change handler. DestroyEvent removes that
 * handler and runs the shutdown routine that disposes the other shared controllers.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UniRx.Async;
using UnityEngine.SceneManagement;
using Util;
using Util.Scenes;
using Util.Singleton;
using Util.Tasks;
using static ConstValue;
using static Util.UI.SelectableController;

/// <summary>アプリケーションに関わるデータを保持するクラス</summary>
public class AppData : SingletonMonoBehaviour<AppData>
{
    /// <summary>
    /// Set to Connecting in Initialize, then to Success or Failure when the sign-in callback fires.
    /// </summary>
    public enum AuthenticationState
    {
        None,
        Connecting,
        Failure,
        Success,
    }

    #region パラメータ

    /// <summary>フォーメーション</summary>
    public readonly Dictionary<byte, FormationIndexData> FormationDatas = new Dictionary<byte, FormationIndexData>();

    /// <summary>武器データ</summary>
    public readonly Dictionary<int, WeaponData> WeaponDatas = new Dictionary<int, WeaponData>();

    /// <summary>防具データ</summary>
    public readonly Dictionary<int, ArmorData> ArmorDatas = new Dictionary<int, ArmorData>();

    /// <summary>装飾品データ</summary>
    public readonly Dictionary<int, ArmorData> AccessoryDatas = new Dictionary<int, ArmorData>();

    /// <summary>エリアデータ</summary>
    public readonly Dictionary<short, List<StageData>> StageDatas = new Dictionary<short, List<StageData>>();

    /// <summary>コンビネーションデータ</summary>
    public readonly Dictionary<short, CombinationData> CombinationDatas = new Dictionary<short, CombinationData>();

    /// <summary>説明文データ</summary>
    public readonly Dictionary<short, TipsData> TipsDatas = new Dictionary<short, TipsData>();

    /// <summary>
    /// NTPの現在時刻との乖離量
    /// </summary>
    private TimeSpan? MisalignedTime;

    /// <summary>
    ///  ネットワーク認証状態
    /// </summary>
    public AuthenticationState Authentication;

    /// <summary>
    /// Six slots. The reference is readonly, but callers can still write its elements.
    /// </summary>
    public readonly int[] SkillPageIndex = new int[6];

    #endregion パラメータ

    /// <summary>
    /// フォーメーションデータベースを読み込む
    /// </summary>
    /// <param name="cancel">キャンセルトークン</param>
    /// <returns>完了通知</returns>
    public async UniTask LoadFormationDatas(CancellationTokenSource cancel)
    {
        // The index CSV must be loaded first. Each parameter row is stored into the Params slot
        // given by PartyIndex on the formation with the same Id, and the lookup throws
        // KeyNotFoundException if no index row has that Id.
        if (FormationDatas.Count == 0)
        {
            string indexCsv = await CSVUtil.LoadCSVAsync("CSV/FormationIndexData", cancel);
            string parameterCsv = await CSVUtil.LoadCSVAsync("CSV/FormationParameterData", cancel);
            var indexList = CSVUtil.SplitRow(indexCsv, true);
            foreach (string row in indexList)
            {
                FormationIndexData formation = new FormationIndexData(CSVUtil.SplitColumn(row, true));
                // Dictionary.Add throws on a duplicate Id. Rows already added stay in the table.
                FormationDatas.Add(formation.Id, formation);
            }

            var parameterList = CSVUtil.SplitRow(parameterCsv, true);
            foreach (string row in parameterList)
            {
                FormationParameterData formation = new FormationParameterData(CSVUtil.SplitColumn(row, true));
                FormationDatas[formation.Id].Params[formation.PartyIndex] = formation;
            }
        }
    }
    /// <summary>
    /// 装備データベースを読み込む
    /// </summary>
    /// <param name="cancel">キャンセルトークン</param>
    /// <returns>完了通知</returns>
    public async UniTask LoadEquipDatas(CancellationTokenSource cancel)
    {
        // Each of the three tables is checked separately, so only tables that are still empty have
        // their files read.
        if (WeaponDatas.Count == 0)
        {
            string csv = await CSVUtil.LoadCSVAsync("CSV/WeaponData", cancel);
            var list = CSVUtil.SplitRow(csv, true);
            foreach (string row in list)
            {
                WeaponData weapon = new WeaponData(CSVUtil.SplitColumn(row, true));
                WeaponDatas.Add(weapon.Id, weapon);
            }
        }
        if (ArmorDatas.Count == 0)
        {
            string csv = await CSVUtil.LoadCSVAsync("CSV/ArmorData", cancel);
            var list = CSVUtil.SplitRow(csv, true);
            foreach (string row in list)
            {
                ArmorData armor = new ArmorData(CSVUtil.SplitColumn(row, true));
                ArmorDatas.Add(armor.Id, armor);
            }
        }
        // Accessories reuse ArmorData, so the accessory file is parsed with the armor column
        // layout.
        if (AccessoryDatas.Count == 0)
        {
            string csv = await CSVUtil.LoadCSVAsync("CSV/AccessoryData", cancel);
            var list = CSVUtil.SplitRow(csv, true);
            foreach (string row in list)
            {
                ArmorData accessory = new ArmorData(CSVUtil.SplitColumn(row, true));
                AccessoryDatas.Add(accessory.Id, accessory);
            }
        }
    }

    /// <summary>
    /// ステージデータベースを読み込む
    /// </summary>
    /// <param name="cancel">キャンセルトークン</param>
    /// <returns>完了通知</returns>
    public async UniTask LoadStageDatas(CancellationTokenSource cancel)
    {
        if (StageDatas.Count == 0)
        {
            string csv = await CSVUtil.LoadCSVAsync("CSV/EpisodeData", cancel);
            var list = CSVUtil.SplitRow(csv, true);
            foreach (string row in list)
            {
                StageData data = new StageData(CSVUtil.SplitColumn(row, true));
                // Rows are grouped by StageId. A list is created the first time an id appears, and
                // rows keep their file order within each list.
                if (!StageDatas.ContainsKey(data.StageId))
                {
                    StageDatas.Add(data.StageId, new List<StageData>());
                }
                StageDatas[data.StageId].Add(data);
            }
        }
    }

    /// <summary>
    /// コンビネーションデータベースを読み込む
    /// </summary>
    /// <param name="cancel">キャンセルトークン</param>
    /// <returns>完了通知</returns>
    public async UniTask LoadCombinationDatas(CancellationTokenSource cancel)
    {
        if(CombinationDatas.Count == 0)
        {
            string csv = await CSVUtil.LoadCSVAsync(CombinationData.CombinationPath, cancel);
            string memberCsv = await CSVUtil.LoadCSVAsync("CSV/CombinationMemberData", cancel);
            var list = CSVUtil.SplitRow(csv, true);
            foreach(string row in list)
            {
                var data = new CombinationData(CSVUtil.SplitColumn(row, true));
                CombinationDatas.Add(data.CombinationId, data);
            }

            // Each member row holds a combination id in column 0 and a member id in column 1. The
            // member id is appended to that combination's TargetMembers, so the id must already
            // exist from the first file.
            list = CSVUtil.SplitRow(memberCsv, true);
            foreach(string row in list)
            {
                var columns = CSVUtil.SplitColumn(row, true);
                CombinationDatas[short.Parse(columns[0])].TargetMembers.Add(short.Parse(columns[1]));
            }
        }
    }

    /// <summary>
    /// ガイドデータベースを読み込む
    /// </summary>
    /// <param name="cancel">キャンセルトークン</param>
    /// <returns>完了通知</returns>
    public async UniTask LoadTipsDatas(CancellationTokenSource cancel)
    {
        if (TipsDatas.Count == 0)
        {
            string csv = await CSVUtil.LoadCSVAsync("CSV/TipsData", cancel);
            var list = CSVUtil.SplitRow(csv, true);
            foreach (string row in list)
            {
                var data = new TipsData(CSVUtil.SplitColumn(row, true));
                TipsDatas.Add(data.Id, data);
            }
        }
    }

    /// <summary>
    /// NTPの時刻取得に成功したかどうか
    /// <para>当クラスでは失敗時は乖離なしとして処理する</para>
    /// </summary>
    public bool IsCompleteNtp => MisalignedTime != null;

    /// <summary>現在時刻</summary>
    public DateTime NetworkTime => MisalignedTime == null ? DateTime.Now : DateTime.Now + (TimeSpan)MisalignedTime;

    protected override void Initialize()
    {
        base.Initialize();
        SceneManager.activeSceneChanged += ActiveSceneChanged;

        CancellationTokenSource cancel = new CancellationTokenSource();
        // ネットワーク上の時刻情報を取得して乖離を計算する
        TaskController.Instance.TaskRun((int)ConstValue.TaskKey.GetNtp, cancel, async () =>
        {
            // A result of DateTime.MinValue is stored as a zero offset, so IsCompleteNtp becomes
            // true either way. Example: if the server is five minutes ahead, the offset is +5
            // minutes and NetworkTime returns the local time plus five minutes.
            DateTime netTime = await NtpUtil.GetTimeAsync(cancel);
            MisalignedTime = DateTime.MinValue < netTime ? netTime - DateTime.Now : TimeSpan.Zero;
        });

        // Set before sign-in starts so that the callback's result overwrites it, even if the
        // callback fires at once.
        Authentication = AuthenticationState.Connecting;
        SocialUtil.Authentication(e => Authentication = e ? AuthenticationState.Success : AuthenticationState.Failure);
    }

    /// <summary>
    /// Clears the statically imported IsPress flag on every active-scene change.
    /// </summary>
    public void ActiveSceneChanged(UnityEngine.SceneManagement.Scene replaced, UnityEngine.SceneManagement.Scene next) => IsPress = false;

    /// <summary>
    /// Unsubscribes the handler added in Initialize before running the same shutdown used at
    /// application quit.
    /// </summary>
    protected override void DestroyEvent()
    {
        base.DestroyEvent();
        SceneManager.activeSceneChanged -= ActiveSceneChanged;
        OnApplicationQuit();
    }

    /// <summary>
    /// Runs both as Unity's quit message and from DestroyEvent.
    /// </summary>
    private void OnApplicationQuit()
    {
        SaveData.Instance?.Dispose();
        TaskController.Instance?.Dispose();
        SceneController.Instance?.Dispose();
        MapController.Dispose();
        Area.Dispose();
    }
}
