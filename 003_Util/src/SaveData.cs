/*
 * Holds the whole persisted game state as one lazily created static instance, serialized to JSON
 * with JsonUtility and written or read through SaveDataUtil with the Password constant. Instance
 * loads on first access and falls back to a freshly built starting profile when no save exists or
 * loading throws. Dictionaries are mirrored into parallel key and value lists around
 * serialization, and dates are kept as strings with a parsed cache. Changes reach disk only
 * through Save, and Load, Delete and RollBack replace the static instance, so references held to
 * the old object stop being the live data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Util.Integer;
using Util.Save;
using Util.Singleton;

/// <summary>
/// JsonUtility writes the public fields and the private SerializeField ones but not Dictionary or
/// DateTime values, which is why those have list and string mirrors.
/// </summary>
[Serializable]
public class SaveData : IDisposable, ISerializationCallbackReceiver
{

    #region Field

    /// <summary>SaveDataのインスタンス</summary>
    private static SaveData instance;

    /// <summary>パスワード</summary>
    private const string Password = "r.o.s.";

    /// <summary>セーブデータのバージョン</summary>
    public string Version;

    /// <summary>BGMのバリューム</summary>
    public float BGMVolue;

    /// <summary>SEのバリューム</summary>
    public float SEVolume;

    /// <summary>あとでガイドを見る選択をしたか</summary>
    public bool IsTermsOfService;

    /// <summary>オープニングデモを最後まで見たか</summary>
    public bool IsOpeningEnd;



    /// <summary>現在のパーティのインデックス</summary>
    public int[] PartyIndex;

    /// <summary>所持しているパーティメンバー</summary>
    public List<AllyData> HaveAllys;

    /// <summary>所持できるパーティの上限</summary>
    public short HaveAllyMax;

    /// <summary>発見済みのパーティメンバー</summary>
    public List<int> OpenDictionary;

    /// <summary>過去のクリアデータ</summary>
    public Dictionary<short, byte> OldArchive;
    /// <summary>
    /// Keys and values of OldArchive, paired by index; rebuilt by OnBeforeSerialize and read back
    /// by OnAfterDeserialize.
    /// </summary>
    [SerializeField]
    private List<short> OldArchiveKey;
    [SerializeField]
    private List<byte> OldArchiveValue;

    /// <summary>解放されている戦場</summary>
    public Dictionary<short, byte> OpenStage;
    /// <summary>
    /// Same index pairing for OpenStage.
    /// </summary>
    [SerializeField]
    private List<short> OpenStageKey;
    [SerializeField]
    private List<byte> OpenStageValue;

    /// <summary>クリア済みの戦場</summary>
    public List<ClearStageData> ClearStage;

    /// <summary>クリアして獲得したアイテム</summary>
    public ItemResult GetItem;

    /// <summary>開放したヒントのステージID</summary>
    public List<short> OpenTips;

    /// <summary>開放したヒントのステージIDの新着</summary>
    public List<short> NewTips;

    /// <summary>戦場マップに遷移した際の新着のステージ</summary>
    public List<short> NewStageInArea;

    /// <summary>クリア後に開放されるステージの新着</summary>
    public List<short> NewStageInStage;



    /// <summary>バトルのスピード</summary>
    public int BattleSpeed;

    /// <summary>戦場の難易度</summary>
    public byte Difficulty;

    /// <summary>何処の戦場にいるか</summary>
    public short StageId;

    /// <summary>何処の戦場にいるか</summary>
    public int StageIndex;

    /// <summary>戦闘中か</summary>
    public bool IsBattling;

    /// <summary>現在のWAVE回数</summary>
    public byte NowWaveCount;

    /// <summary>現在のターン数</summary>
    public short Turn;

    /// <summary>リプレイ用にあらかじめ決められた行動順</summary>
    public List<Act> SimulateCommands;

    /// <summary>現在のパーティのバトル内容のデータ</summary>
    public List<NowAllyData> AllysBattleData;

    /// <summary>戦闘中の相手のデータ</summary>
    public List<NowUnitData> EnemysBattleData;

    /// <summary>指示ターン中に記録されたコマンド</summary>
    public List<ActData> SavedCommands;




    /// <summary>鮮度値</summary>
    public byte Stamina;

    /// <summary>最後に鮮度値が回復した日時</summary>
    [SerializeField]
    private string LastStaminaHealTimeStr;
    /// <summary>
    /// Parsed cache of LastStaminaHealTimeStr that is not serialized; DateTime.MinValue means it
    /// has not been parsed yet. The other DateTime caches below follow the same pattern.
    /// </summary>
    private DateTime _LastStaminaHealTime;

    /// <summary>最後にログインした日時</summary>
    [SerializeField]
    private string LastLoginDayStr;
    private DateTime _LastLoginDay;

    /// <summary>ログインボーナスの回数</summary>
    public byte LoginBonusIndex;

    /// <summary>所持チケット</summary>
    public int Ticket;

    /// <summary>ユーザーの名前</summary>
    public string UserName;

    /// <summary>ユーザーの顔画像</summary>
    public short FaceId;

    /// <summary>武器所持数</summary>
    public List<Vector2Int> HaveWeapon;
    /// <summary>防具所持数</summary>
    public List<Vector2Int> HaveArmor;
    /// <summary>アクセサリ所持数</summary>
    public List<Vector2Int> HaveAccessory;
    public const short HaveEquipMax = 999;



    /// <summary>選択しているフォーメーション</summary>
    public byte SelectFormation;

    /// <summary>取得可能なフォーメーション</summary>
    public List<byte> HaveFormation;

    /// <summary>ローカル通知フラグ</summary>
    public bool IsNotification;

    /// <summary>ウェイトフラグ</summary>
    public bool IsWaveWait;

    /// <summary>全体通常攻撃フラグ</summary>
    public bool IsConfirmAllNormalAttack;

    /// <summary>リピート用行動登録フラグ</summary>
    public bool IsConfirmRepeatCommand;

    /// <summary>ガタス演出を見た事があるフラグ</summary>
    public bool IsConfirmGathas;

    /// <summary>難易度変更が可能かフラグ</summary>
    public bool IsCanChangeDifficulty;

    /// <summary>ステージクリア演出を表示するカウント</summary>
    public byte StageClearMovieCount;

    /// <summary>フィーバー開始時刻</summary>
    [SerializeField]
    private string StartFeaverStr;
    private DateTime _StartFeaver;

    /// <summary>現在フィーバー中フラグ</summary>
    public bool IsNowBattleFeaver;

    /// <summary>ガチャ未表示の装置</summary>
    public List<Vector2Int> NewGetEquip;

    /// <summary>ガチャ演出を見た武器</summary>
    public List<Vector2Int> ShowedNewEquip;

    /// <summary>ロールバック用のパラメータ</summary>
    [SerializeField]
    private string RollBackDataStr;

    /// <summary>エンディングを見た</summary>
    public bool IsGotoEnding;

    /// <summary>引き継ぎをした日付</summary>
    [SerializeField]
    private string TakeOverDateStr;
    private DateTime _TakeOverDate;

    /// <summary>ツイートした日付</summary>
    [SerializeField]
    private string TweetDateStr;
    private DateTime _TweetDate;

    #endregion

    #region Property

    /// <summary>SaveDataのインスタンス</summary>
    public static SaveData Instance
    {
        // Loads on the first read and again after Dispose has cleared the static field; later
        // reads return the same object.
        get
        {
            if (instance == null)
            {
                Load();
            }

            return instance;
        }
    }

    /// <summary>ロード</summary>
    public static void Load()
    {
        // With no save present the starting profile is used, and it reaches disk only when
        // something later calls Save.
        if (File.Exists(SaveDataUtil.SavePath))
        {
            try
            {
                //ロード
                instance = JsonUtility.FromJson<SaveData>(SaveDataUtil.Load(Password, false, null));
            }
            catch (Exception e)
            {
                Debug.LogError($"{e.Message}\n{e.StackTrace}");
                // A save that fails to read or parse is logged and replaced in memory by the
                // starting profile; the old data stays on disk until the next Save overwrites it.
                instance = FirstDate();
            }
        }
        else
        {
            instance = FirstDate();
        }
    }

    /// <summary>セーブ</summary>
    public void Save()
    {
        // Stamps the running application version before serializing, so each written save records
        // the build that wrote it.
        Version = Application.version;
        // ToJson invokes OnBeforeSerialize, which refreshes the dictionary mirror lists just
        // before they are written.
        SaveDataUtil.Save(JsonUtility.ToJson(this), Password, false, null);
    }

    /// <summary>SaveDataインスタンスを破棄</summary>
    public virtual void Dispose()
    {
        // Only clears the static reference; the next Instance read reloads from disk, so changes
        // not yet saved are dropped.
        instance = null;
    }

    /// <summary>Save</summary>
    public void OnBeforeSerialize()
    {
        //過去のクリアデータ
        OldArchiveKey = new List<short>();
        // The lists are rebuilt from scratch each time, so keys removed from a dictionary do not
        // linger in the saved data.
        OldArchiveValue = new List<byte>();
        foreach (var pair in OldArchive)
        {
            OldArchiveKey.Add(pair.Key);
            OldArchiveValue.Add(pair.Value);
        }

        //解放済み戦場
        OpenStageKey = new List<short>();
        OpenStageValue = new List<byte>();
        foreach (var pair in OpenStage)
        {
            OpenStageKey.Add(pair.Key);
            OpenStageValue.Add(pair.Value);
        }
    }

    /// <summary>Load</summary>
    public void OnAfterDeserialize()
    {
        //過去のクリアデータ
        OldArchive = new Dictionary<short, byte>();
        // Key and value lists are paired by index, so they need equal length, and Dictionary.Add
        // needs each key to appear only once.
        for (int i = 0; i < OldArchiveKey.Count; i++)
        {
            OldArchive.Add(OldArchiveKey[i], OldArchiveValue[i]);
        }

        //解放済み戦場
        OpenStage = new Dictionary<short, byte>();
        for (int i = 0; i < OpenStageKey.Count; i++)
        {
            OpenStage.Add(OpenStageKey[i], OpenStageValue[i]);
        }
    }

    /// <summary>データの削除</summary>
    public void Delete()
    {
        // Replaces the live instance with the starting profile and writes it over the existing
        // save at once.
        instance = FirstDate();
        instance.Save();
    }

    /// <summary>コンストラクタ</summary>
    private SaveData()
    {
        //配列やリストを初期化
        HaveAllys = new List<AllyData>();
        // Creates every collection that FirstDate and later play append to, so callers can Add
        // without null checks; PartyIndex, GetItem and the battle lists other than SavedCommands
        // are left unset here.
        OpenDictionary = new List<int>();
        OpenTips = new List<short>();
        NewTips = new List<short>();
        HaveWeapon = new List<Vector2Int>();
        HaveArmor = new List<Vector2Int>();
        HaveAccessory = new List<Vector2Int>();
        HaveFormation = new List<byte>();
        NewStageInArea = new List<short>();
        NewStageInStage = new List<short>();
        ClearStage = new List<ClearStageData>();
        OldArchive = new Dictionary<short, byte>();
        OpenStage = new Dictionary<short, byte>();
        NewGetEquip = new List<Vector2Int>();
        ShowedNewEquip = new List<Vector2Int>();
        SavedCommands = new List<ActData>();
    }

    /// <summary>初期データ</summary>
    private static SaveData FirstDate()
    {
        // Stamina starts full at StaminaController.MaxStamina, and PartyIndex maps party slots to
        // HaveAllys positions: slot 0 shows HaveAllys[0], slot 1 shows HaveAllys[4] and slot 2
        // shows HaveAllys[5].
        var saveData = new SaveData
        {
            //音量
            BGMVolue = 1.0f,
            SEVolume = 1.0f,

            //バトルのスピード
            BattleSpeed = 1,

            //鮮度
            Stamina = StaminaController.MaxStamina,

            //所持パーティ数
            HaveAllyMax = 100,

            //パーティの登録位置
            PartyIndex = new int[] { 0, 4, 5, 3, 2, 1 },
        };

        //CSVから現パーティメンバーの情報取得して保存
        var allyCsvData = Util.CSVUtil.LoadCSVData("CSV/AllyBaseData", true, true);
        // Rows are taken in CSV order, so which starting ally lands at each HaveAllys position,
        // and so in each party slot, depends on the row order of the CSV.
        foreach (var row in allyCsvData)
        {
            var newAllyData = new AllyData(row);
            // Only rows whose Id matches one of these six values join the starting roster, and
            // their AllyId is also marked as discovered.
            switch (newAllyData.Id)
            {
                case 13:
                case 41:
                case 55:
                case 89:
                case 97:
                case 166:
                    saveData.HaveAllys.Add(newAllyData);
                    saveData.OpenDictionary.Add(newAllyData.AllyId);
                    break;
            }
        }

        //初期フォーメーション
        saveData.SelectFormation = 1;

        //フォーメーションを開放
        saveData.HaveFormation.Add(1);

        //ローカル通知フラグ
        saveData.IsNotification = true;

        //ウェイトフラグ
        saveData.IsWaveWait = true;

        //全体通常攻撃フラグ
        saveData.IsConfirmAllNormalAttack = true;//ON

        //リピート用行動登録フラグ
        saveData.IsConfirmRepeatCommand = true;//ON

        //ガタス演出を見た事があるフラグ
        saveData.IsConfirmGathas = true;//ON

        //所持チケット
        saveData.Ticket = 100;

        //初期装備を設定
        for (var i = 0; i < saveData.HaveAllys.Count; i++)
        {
            switch (i)
            {
                case 0:
                    saveData.HaveWeapon.Add(new Vector2Int(16, i));
                    saveData.HaveArmor.Add(new Vector2Int( 2, i));
                    break;
                case 1:
                    saveData.HaveWeapon.Add(new Vector2Int(47, i));
                    saveData.HaveArmor.Add(new Vector2Int(26, i));
                    break;
                case 2:
                    saveData.HaveWeapon.Add(new Vector2Int(36, i));
                    saveData.HaveArmor.Add(new Vector2Int(26, i));
                    break;
                case 3:
                    saveData.HaveWeapon.Add(new Vector2Int(26, i));
                    saveData.HaveArmor.Add(new Vector2Int(26, i));
                    break;
                case 4:
                    saveData.HaveWeapon.Add(new Vector2Int( 1, i));
                    saveData.HaveArmor.Add(new Vector2Int(26, i));
                    break;
                case 5:
                    saveData.HaveWeapon.Add(new Vector2Int( 2, i));
                    saveData.HaveArmor.Add(new Vector2Int(26, i));
                    break;
            }

            // Each ally points at list position i, which holds the entry added in this same pass
            // because HaveWeapon and HaveArmor start empty.
            saveData.HaveAllys[i].WeaponIndex = i;
            saveData.HaveAllys[i].ArmorIndex = i;
        }

        saveData.FaceId = 1;

        //ステージクリア演出を表示するカウント
        saveData.StageClearMovieCount = 255;

        return saveData;
    }

    /// <summary>新規データ作成</summary>
    public void DataTakeoverNewGame()
    {
        //オープニングを見る
        IsOpeningEnd = false;


        // Stages opened in this run are folded into OldArchive; a key that is already archived
        // keeps its earlier value.
        foreach (var pair in OpenStage)
        {
            if (!OldArchive.ContainsKey(pair.Key))
            {
                OldArchive.Add(pair.Key, pair.Value);
            }
        }
        
        // Cleared stages not yet archived are recorded with 0, and every clear flag is reset while
        // the ClearStage entries themselves are kept.
        foreach (var clearStage in ClearStage)
        {
            if (!OldArchive.ContainsKey(clearStage.StageId))
            {
                OldArchive.Add(clearStage.StageId, 0);
            }

            clearStage.IsClear = false;
        }
        
        // The new-stage markers and open stages are emptied only after the merges above have
        // copied what they need.
        NewStageInArea.Clear();
        NewStageInStage.Clear();
        // The takeover date set next keeps only the calendar day, and the heal tops Stamina up to
        // MaxStamina, so 30 gets 70; that heal also saves through SaveData.Instance.
        OpenStage.Clear();
        
        //引き継ぎ日を記録
        TakeOverDate = AppData.Instance.NetworkTime;

        //回復
        StaminaController.Instance.HealStamina((byte)(StaminaController.MaxStamina - Stamina));
    }

    /// <summary>ガタス向けにデータを復元</summary>
    public void GotoHardCore()
    {
        //エンディングを見ていない
        IsGotoEnding = false;

        //難易度をIGASにする
        Difficulty = (byte)ConstValue.Difficulty.Hard;

        //難易度変更可
        IsCanChangeDifficulty = true;


        // Runs the same archive merge as DataTakeoverNewGame after switching the difficulty to
        // Hard and allowing difficulty changes.
        foreach (var pair in OpenStage)
        {
            if (!OldArchive.ContainsKey(pair.Key))
            {
                OldArchive.Add(pair.Key, pair.Value);
            }
        }
        
        foreach (var clearStage in ClearStage)
        {
            if (!OldArchive.ContainsKey(clearStage.StageId))
            {
                OldArchive.Add(clearStage.StageId, 0);
            }

            clearStage.IsClear = false;
        }
        
        NewStageInArea.Clear();
        NewStageInStage.Clear();
        // Unlike the takeover path, this one also drops the rollback snapshot and saves directly,
        // and leaves stamina and the takeover date untouched.
        OpenStage.Clear();

        //巻き戻しデータ破棄
        RollBackDataStr = null;

        //保存
        Save();
    }

    /// <summary>パーティメンバーのデータ</summary>
    public AllyData[] PartyMember
    {
        get
        {
            // Builds a new array on each read, one entry per party slot; a negative index marks an
            // empty slot and yields null, and other indices read HaveAllys directly.
            AllyData[] data = new AllyData[PartyIndex.Length];
            for (int i = 0; i < PartyIndex.Length; i++)
            {
                data[i] = PartyIndex[i] < 0 ? null : HaveAllys[PartyIndex[i]];
            }

            return data;
        }
    }

    /// <summary>ステージIDからクリアステージデータ取得</summary>
    public ClearStageData GetClearStage(short stageId)
    {
        // Linear scan returning the first entry with the given stage id, or null when none
        // matches; IsClearStage treats that null as not cleared.
        foreach (var c in ClearStage)
        {
            if (c.StageId == stageId)
            {
                return c;
            }
        }

        return null;
    }

    /// <summary>ステージIDからクリアステージデータ取得</summary>
    public bool IsClearStage(short stageId)
    {
        //今ステージをクリアしたか
        return GetClearStage(stageId)?.IsClear ?? false;
    }




    /// <summary>鮮度値の最後に回復した日時</summary>
    public DateTime LastStaminaHealTime
    {
        get
        {
            // MinValue doubles as the not-yet-parsed flag, so with an empty string the property
            // stays at MinValue on every read.
            if (_LastStaminaHealTime == DateTime.MinValue
                && !string.IsNullOrEmpty(LastStaminaHealTimeStr))
            {
                // Written in the sortable form, which every culture parses alike; a string saved
                // in a culture's default format still parses as before.
                _LastStaminaHealTime = DateTime.Parse(LastStaminaHealTimeStr);
            }

            return _LastStaminaHealTime;
        }
        set
        {
            _LastStaminaHealTime = value;
            // The "s" format keeps whole seconds only, so a value read back after reload loses any
            // fraction of a second.
            LastStaminaHealTimeStr = value.ToString("s");
        }
    }

    /// <summary>最後にログインした日時</summary>
    public DateTime LastLoginDay
    {
        get
        {
            if (_LastLoginDay == DateTime.MinValue
                && !string.IsNullOrEmpty(LastLoginDayStr))
            {
                _LastLoginDay = DateTime.Parse(LastLoginDayStr);
            }

            return _LastLoginDay;
        }
        set
        {
            _LastLoginDay = value;
            LastLoginDayStr = value.ToString("s");
        }
    }

    /// <summary>チケット獲得</summary>
    public int GetTicket(int add)
    {
        var ticketBefore = Ticket;
        // The returned difference is the amount actually applied, so callers see less than add
        // whenever AddSafety limits the result.
        Ticket = IntegerTypeUtil.AddSafety(Ticket, add, Int32.MinValue, Int32.MaxValue);
        return Ticket - ticketBefore;
    }

    /// <summary>次の演出までのカウント</summary>
    public static byte NextMovieCount => (byte)UnityEngine.Random.Range(4, 7);

    /// <summary>フィーバー開始時刻</summary>
    public DateTime StartFeaver
    {
        get
        {
            if (_StartFeaver == DateTime.MinValue
                && !string.IsNullOrEmpty(StartFeaverStr))
            {
                _StartFeaver = DateTime.Parse(StartFeaverStr);
            }

            return _StartFeaver;
        }
        set
        {
            _StartFeaver = value;
            StartFeaverStr = value.ToString("s");
        }
    }

    /// <summary>ロールバック地点を設定</summary>
    public void SetRollBackData()
    {
        // Snapshots the whole current state as JSON, including any older RollBackDataStr, and
        // keeps it in this object so the next Save writes it too.
        RollBackDataStr = JsonUtility.ToJson(this);
    }

    /// <summary>ロールバック地点を破棄</summary>
    public void ClearRollBackData()
    {
        RollBackDataStr = null;
    }

    /// <summary>ロールバック</summary>
    public void RollBack()
    {
        // Replaces the static instance with the snapshot, so this object and any references to it
        // are no longer the live data.
        instance = JsonUtility.FromJson<SaveData>(RollBackDataStr);
        // Drops the older snapshot carried inside the restored copy.
        instance.RollBackDataStr = null;
        // The gauge reads SaveData.Instance, which already is the restored object here, so this
        // refresh has to follow the assignment above.
        StaminaController.Instance.ResetGuage();
        instance.Save();
    }

    /// <summary>セーブデータを引き継ぎ可能な日時</summary>
    public DateTime TakeOverDate
    {
        get
        {
            if (_TakeOverDate == DateTime.MinValue
                && !string.IsNullOrEmpty(TakeOverDateStr))
            {
                _TakeOverDate = DateTime.Parse(TakeOverDateStr);
            }

            return _TakeOverDate;
        }
        set
        {
            // Time of day is dropped: any moment is stored as midnight of its day.
            _TakeOverDate = value.Date;
            TakeOverDateStr = _TakeOverDate.ToString("s");
        }
    }

    /// <summary>ツイートした日付</summary>
    public DateTime TweetDate
    {
        get
        {
            if (_TweetDate == DateTime.MinValue
                && !string.IsNullOrEmpty(TweetDateStr))
            {
                _TweetDate = DateTime.Parse(TweetDateStr);
            }

            return _TweetDate;
        }
        set
        {
            // Also stored as midnight of the day.
            _TweetDate = value.Date;
            TweetDateStr = _TweetDate.ToString("s");
        }
    }

    #endregion


}
