/*
 * Runs the battle scene as a singleton. On initialization it waits for the start sounds, then
 * loads stage, formation, equipment, action, enemy and wave data. It fills in the party's sprites
 * and the enemy slots for the current wave, restores any saved mid-battle state, and then fades
 * out the loading window. After that, UI buttons call its public methods, which mostly forward to
 * CommandController, sometimes after a question window asks the player to confirm. It shares
 * battle speed, skill pages, saved unit data and the drop table with other code through the
 * SaveData and AppData singletons.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;
using Util;
using Util.Arrays;
using Util.Coroutines;
using Util.Scenes;
using Util.Singleton;
using Util.Sounds;
using Util.Tasks;
using Util.UI.Texts;

public class BattleController : SingletonMonoBehaviour<BattleController>
{
    #region SerializeField
    public DualStandArray AllyStand;
    public DualStandAllyStatusArray AllyStandStatus;
    public DualEnemyArray EnemyStand;
    public GameObject[] EffectPrefab;
    public GameObject DropEffectPrefab;
    public Transform EffectParent;
    public GameObject[] CommandParent;
    public Button BackButton;
    public SkillController SkillWindow;
    public Sprite[] WeaponSprites;
    public Sprite[] EffectSprites;
    [SerializeField]
    private EscapeWindow _EscapeWindow;
    public ExtinctionAllyWindow ExtinctionWindow;
    [SerializeField]
    private Text[] TreasureText;
    public Transform[] TreasureImage;
    public Transform StatusParent;
    public Transform ActUnitParent;
    public GameObject[] WeaponHitEffectPrefab;
    public Animator Flash;
    [SerializeField]
    private Image BGImage;
    public Button RepeatCommandButton;
    [SerializeField]
    private Image[] BattleSpeedFrames;
    [SerializeField]
    private Text ChangeParamText;
    public RectTransform ChangeParamTextFrame;
    [SerializeField]
    private WaveCount _WaveCount;
    public MessageWindow ClearWaveWindow;
    #endregion SerializeField

    #region PublicFields
    /// <summary>
    /// Fixed at party size. Initialize calls Load only for slots whose PartyIndex is zero or more,
    /// so RandomTarget checks Data for null on each slot.
    /// </summary>
    public Ally[] Allys = new Ally[ConstValue.PartyMax];
    /// <summary>
    /// Filled in Initialize with one, two or three EnemyStand units, based on the wave's enemy
    /// count. Its index matches the enemy position in the drop table and the order of
    /// EnemysBattleData.
    /// </summary>
    public readonly List<Enemy> Enemys = new List<Enemy>();
    /// <summary>
    /// Keyed by mastery, then by SortNo. Built from the ActData CSV, leaving out rows with Enemy
    /// mastery or a SortNo that is not positive.
    /// </summary>
    public readonly Dictionary<ConstValue.MasteryType, Dictionary<int, ActData>> ActDatas = new Dictionary<ConstValue.MasteryType, Dictionary<int, ActData>>();
    #endregion PublicFields

    #region PrivateFields
    /// <summary>
    /// Copied from the current wave's IsBoss value. Zero means a normal wave; a value n above zero
    /// picks the BGM n-1 steps after boss1.
    /// </summary>
    private byte BossType;
    private int _TreasureNormalCount;
    private int _TreasureRareCount;
    #endregion PrivateFields

    #region PublicProperties
    public bool IsBoss { get { return 0 < BossType; } }
    public int TreasureNormalCount
    {
        get
        {
            return _TreasureNormalCount;
        }
        set
        {
            _TreasureNormalCount = value;
            // Setting the count also refreshes its label, so a value of 3 shows "× 3" right away.
            TreasureText[0].text = string.Format("× {0}", value);
        }
    }
    public int TreasureRareCount
    {
        get
        {
            return _TreasureRareCount;
        }
        set
        {
            _TreasureRareCount = value;
            // Same as the normal counter but writes to the second label.
            TreasureText[1].text = string.Format("× {0}", value);
        }
    }
    #endregion PublicProperties

    #region Methods

    protected override void Initialize()
    {
        base.Initialize();
        // This token source is handed to every awaited load in the task below, so one token covers
        // the whole load sequence.
        var cancel = new CancellationTokenSource();
        // ロード用の処理割り当て
        TaskController.Instance.TaskRun((int)ConstValue.TaskKey.GameInitialize, cancel, async () =>
        {
            // 演出割込待ち
            await UniTaskUtil.WaitUntil(() => SoundManager.Instance.IsCompleteLoadStartBGM && SoundManager.Instance.IsCompleteLoadStartSE, cancel);
            // ステージデータロード
            await AppData.Instance.LoadStageDatas(cancel);
            // 隊列データロード
            await AppData.Instance.LoadFormationDatas(cancel);
            // 装備データロード
            await AppData.Instance.LoadEquipDatas(cancel);
            // nullチェック
            if (SaveData.Instance.AllysBattleData == null) SaveData.Instance.AllysBattleData = new List<NowAllyData>();
            // Later code tells a fresh battle from a resumed one by calling IsNullOrEmpty on these
            // lists, and SaveUnitNowData calls Clear on them, so both lists must exist.
            if (SaveData.Instance.EnemysBattleData == null) SaveData.Instance.EnemysBattleData = new List<NowUnitData>();
            // CSVロード
            var allActData = new Dictionary<int, ActData>();
            // Creates one sub-table per mastery before the CSV is read, so the
            // ActDatas[actData.Mastery] lookup below does not throw for any non-Enemy (0) mastery.
            foreach (ConstValue.MasteryType masteryType in System.Enum.GetValues(typeof(ConstValue.MasteryType)))
            {
                if (masteryType != ConstValue.MasteryType.Enemy)
                {
                    ActDatas.Add(masteryType, new Dictionary<int, ActData>());
                }
            }
            string allActData_csv = await CSVUtil.LoadCSVAsync("CSV/ActData", cancel);
            foreach (var line in CSVUtil.SplitRow(allActData_csv, true))
            {
                var actData = new ActData(CSVUtil.SplitColumn(line, true));
                // Every row is keyed by Id. A duplicate Id throws from Dictionary.Add and stops
                // the load.
                allActData.Add(actData.Id, actData);
                // マスタリー別行動データ格納
                if (actData.Mastery != ConstValue.MasteryType.Enemy && 0 < actData.SortNo)
                {
                    // A duplicate SortNo within one mastery also throws here.
                    ActDatas[actData.Mastery].Add(actData.SortNo, actData);
                }
            }
            await AppData.Instance.LoadCombinationDatas(cancel);
            var allEnemyData = new Dictionary<int, EnemyData>();
            string allEnemyData_csv = await CSVUtil.LoadCSVAsync("CSV/EnemyData", cancel);
            foreach (var line in CSVUtil.SplitRow(allEnemyData_csv, true))
            {
                var enemyData = new EnemyData(CSVUtil.SplitColumn(line, true));
                // Enemy rows are keyed by Id the same way. Sprites are attached to these shared
                // entries later, only for enemies that appear.
                allEnemyData.Add(enemyData.Id, enemyData);
            }
            // The formation chosen in the save supplies the per-slot parameters passed to each
            // ally's Load.
            var formationData = AppData.Instance.FormationDatas[SaveData.Instance.SelectFormation];
            await BattleValueController.Instance.Initialize(cancel);
            var standPaths = new Dictionary<short, string>();
            var facePaths = new Dictionary<short, string>();
            var downPaths = new Dictionary<short, string>();
            // Collects at most one resource path per AllyId for each sprite the member lacks. The
            // three batch loads below therefore fetch only missing sprites, and each id only once.
            foreach (var ally in SaveData.Instance.PartyMember)
            {
                if (ally != null)
                {
                    if (ally.Stand == null && !standPaths.ContainsKey(ally.AllyId))
                    {
                        standPaths.Add(ally.AllyId, ally.StandPath);
                    }
                    if (ally.Face == null && !facePaths.ContainsKey(ally.AllyId))
                    {
                        facePaths.Add(ally.AllyId, ally.FacePath);
                    }
                    if (ally.Down == null && !downPaths.ContainsKey(ally.AllyId))
                    {
                        downPaths.Add(ally.AllyId, ally.DownPath);
                    }
                }
            }
            // アレイ味方画像ロード
            var standSets = await ResourcesUtil.LoadAsync<short, Sprite>(standPaths, cancel);
            var faceSets = await ResourcesUtil.LoadAsync<short, Sprite>(facePaths, cancel);
            var downSets = await ResourcesUtil.LoadAsync<short, Sprite>(downPaths, cancel);
            // 画像ロード
            for (int i = 0; i < SaveData.Instance.PartyIndex.Length; i++)
            {
                // A negative PartyIndex marks an empty slot. For the other slots, missing sprites
                // come from the batch results by AllyId, and Load gets saved battle data only when
                // resuming.
                if (0 <= SaveData.Instance.PartyIndex[i])
                {
                    // 立ち絵
                    if (SaveData.Instance.PartyMember[i].Stand == null)
                    {
                        SaveData.Instance.PartyMember[i].Stand = standSets[SaveData.Instance.PartyMember[i].AllyId];
                    }
                    // 顔
                    if (SaveData.Instance.PartyMember[i].Face == null)
                    {
                        SaveData.Instance.PartyMember[i].Face = faceSets[SaveData.Instance.PartyMember[i].AllyId];
                    }
                    // 戦闘不能時
                    if (SaveData.Instance.PartyMember[i].Down == null)
                    {
                        SaveData.Instance.PartyMember[i].Down = downSets[SaveData.Instance.PartyMember[i].AllyId];
                    }
                    // データスロット
                    Allys[i].Load(SaveData.Instance.PartyMember[i], allActData, formationData.Params[i], SaveData.Instance.AllysBattleData.IsNullOrEmpty() ? null : SaveData.Instance.AllysBattleData[i]);
                }

            }
            // ウェーブクリアかどうか
            var isClearStage = SaveData.Instance.IsClearStage(SaveData.Instance.StageId);
            // [ウェーブ番号, 敵ポジション(0 ~ 2)]
            var waveEnemys = new List<Vector2Int>();
            // ウェーブCSV読込
            string waveData_csv = await CSVUtil.LoadCSVAsync("CSV/WaveData", cancel);
            // Every row for this stage adds to SumWaveCount. Boss rows are skipped once the stage
            // is cleared, so they count neither as waves nor as drop sources.
            foreach (var line in CSVUtil.SplitRow(waveData_csv, true))
            {
                var wave = new WaveData(CSVUtil.SplitColumn(line, true));
                if (wave.StageId == SaveData.Instance.StageId)
                {
                    if (0 < wave.IsBoss && isClearStage) continue;
                    // ウェーブ数加算
                    ++BattleValueController.Instance.SumWaveCount;
                    // Only the current wave builds enemies, but the loop keeps going so
                    // SumWaveCount and waveEnemys cover every wave of the stage.
                    if (wave.WaveId == SaveData.Instance.NowWaveCount)
                    {
                        // The second index is the enemy count minus one and the first is the
                        // position. For example, two enemies use [0,1] and [1,1].
                        switch (wave.Enemys.Count)
                        {
                            case 1:
                                Enemys.Add(EnemyStand[0, 0]);
                                break;
                            case 2:
                                Enemys.Add(EnemyStand[0, 1]);
                                Enemys.Add(EnemyStand[1, 1]);
                                break;
                            case 3:
                                Enemys.Add(EnemyStand[0, 2]);
                                Enemys.Add(EnemyStand[1, 2]);
                                Enemys.Add(EnemyStand[2, 2]);
                                break;
                        }
                        // Sprites load one enemy at a time and are cached on the shared table
                        // entry. Each unit then loads a new EnemyData built from that entry, plus
                        // its saved data at the same index when resuming.
                        for (int i = 0; i < Enemys.Count; i++)
                        {
                            if (allEnemyData[wave.Enemys[i]].Stand == null)
                            {
                                var getSprite = await ResourcesUtil.LoadAsync<Sprite>($"Common/Sprites/Enemy/Enemy_{wave.Enemys[i]}", cancel);
                                allEnemyData[wave.Enemys[i]].Stand = getSprite;
                            }
                            Enemys[i].Load(new EnemyData(allEnemyData[wave.Enemys[i]]), allActData, SaveData.Instance.EnemysBattleData.IsNullOrEmpty() ? null : SaveData.Instance.EnemysBattleData[i]);
                        }
                        // ボスの場合true
                        BossType = wave.IsBoss;
                        BGImage.sprite = await ResourcesUtil.LoadAsync<Sprite>($"Battle/BG/{wave.BG}", cancel);
                    }
                    // Records (wave, position) for every enemy of every counted wave. For example,
                    // waves 1 and 2 with 2 and 3 enemies give (1,0),(1,1),(2,0),(2,1),(2,2).
                    for (int i = 0; i < wave.Enemys.Count; i++)
                    {
                        waveEnemys.Add(new Vector2Int(wave.WaveId, i));
                    }
                }
            }
            // データがなければ取得演出再生
            if (SaveData.Instance.AllysBattleData.IsNullOrEmpty())
            {
                // A fresh battle rolls the drop table once for the whole stage from waveEnemys,
                // then resets skill pages to 1 and both treasure counters to 0. A resumed battle
                // keeps the saved table.
                SaveData.Instance.GetItem = new ItemResult();
                SaveData.Instance.GetItem.GetItem(waveEnemys);

                // 初期スキルページ
                for (int i = 0; i < AppData.Instance.SkillPageIndex.Length; i++)
                {
                    AppData.Instance.SkillPageIndex[i] = 1;
                }
                TreasureNormalCount = 0;
                TreasureRareCount = 0;
            }
            // 取得判別用
            else
            {
                // When resuming, a page index of 0 is treated as unset and raised to 1.
                for (int i = 0; i < AppData.Instance.SkillPageIndex.Length; i++)
                {
                    if (AppData.Instance.SkillPageIndex[i] == 0) AppData.Instance.SkillPageIndex[i] = 1;
                }
                // Counts drops already earned: every entry from an earlier wave, plus entries from
                // this wave whose enemy is dead. For example, on wave 2 with entries (1,0),(2,1)
                // and enemy 1 dead, the count is 2.
                TreasureNormalCount = SaveData.Instance.GetItem.GetNormal.Where(e => e.x < SaveData.Instance.NowWaveCount || (e.x == SaveData.Instance.NowWaveCount && Enemys[e.y].IsDead)).Count();
                TreasureRareCount = SaveData.Instance.GetItem.GetRare.Where(e => e.x < SaveData.Instance.NowWaveCount || (e.x == SaveData.Instance.NowWaveCount && Enemys[e.y].IsDead)).Count();
            }
            // Entries for living enemies of the current wave become pending drops on those
            // enemies, one increment per entry. Rare entries follow below.
            foreach (var item in SaveData.Instance.GetItem.GetNormal)
            {
                if (item.x == SaveData.Instance.NowWaveCount && !Enemys[item.y].IsDead)
                {
                    Enemys[item.y].DropNormal++;
                }
            }
            foreach (var item in SaveData.Instance.GetItem.GetRare)
            {
                if (item.x == SaveData.Instance.NowWaveCount && !Enemys[item.y].IsDead)
                {
                    Enemys[item.y].DropRare++;
                }
            }

            // Tips load only when the current wave equals the stage's counted wave total.
            if (BattleValueController.Instance.SumWaveCount == SaveData.Instance.NowWaveCount)
            {
                await AppData.Instance.LoadTipsDatas(cancel);
            }
            LogController.Instance.Add($"第{SaveData.Instance.NowWaveCount}ウェーブ");
            // With no saved simulated commands, the command controller starts the player's turn.
            // Otherwise the value controller starts the turn with 600.
            if (SaveData.Instance.SimulateCommands.IsNullOrEmpty())
            {
                CommandController.Instance.TurnInitialize();
            }
            else
            {
                BattleValueController.Instance.TurnInitialize(600);
            }
            // BGMを再生する
            if (IsBoss)
            {
                // BGM values are stepped by BossType, so 1 plays boss1 and 2 plays the next
                // member.
                SoundManager.Instance.PlayBGM(BGM.boss1 + (BossType - 1));
            }
            else
            {
                SoundManager.Instance.PlayBGM(BGM.battle_normal);
            }
            _WaveCount.Show(IsBoss);
            _WaveCount = null;
            // BattleSpeed取得
            ChangeSpeedValue(SaveData.Instance.BattleSpeed);
            // The fade runs last, so the loading screen stays up until music, speed and wave
            // display are set.
            NowLoadingWindow.Instance.FadeOut();
        });
    }

    ///<summary>
    /// 前に戻る
    ///</summary>
    public void Back()
    {
        CommandController.Instance.Back(true);
    }

    ///<summary>
    /// 攻撃対象を次に選択する
    ///</summary>
    public void NextTarget()
    {
        // The old cursor is hidden before TargetIndex changes. CheckTarget then runs on the new
        // index before the cursor is shown with the selecting ally's weapon type.
        Enemys[CommandController.Instance.TargetIndex].DisplayCursol(false, ConstValue.MasteryType.Enemy);
        CommandController.Instance.TargetIndex++;
        CommandController.Instance.CheckTarget();
        Enemys[CommandController.Instance.TargetIndex].DisplayCursol(true, CommandController.Instance.NowSelect._AllyData.Weapon.WeaponType);
    }

    ///<summary>
    /// 通常攻撃
    ///</summary>
    public void NormalAttack()
    {
        // The action is built from the selecting ally's weapon. The two flags match those passed
        // for Diffence.
        CommandController.Instance.SelectCommand(ActData.NormalAttack(CommandController.Instance.NowSelect._AllyData.Weapon), true, false);
    }

    ///<summary>
    /// 防御
    ///</summary>
    public void Diffence()
    {
        CommandController.Instance.SelectCommand(ActData.Diffence, true, false);
    }

    ///<summary>
    /// スキル
    ///</summary>
    public void Skill()
    {
        // Show receives the page stored for the selecting slot and returns the page to keep, so
        // each party slot remembers its own skill page.
        AppData.Instance.SkillPageIndex[CommandController.Instance.SelectingIndex] = SkillWindow.Show(CommandController.Instance.NowSelect.SkillDatas, AppData.Instance.SkillPageIndex[CommandController.Instance.SelectingIndex]);
    }

    public void SkillPageChange(int add)
    {
        // The window applies the page step and returns the resulting page, which is stored for the
        // same slot.
        AppData.Instance.SkillPageIndex[CommandController.Instance.SelectingIndex] = SkillWindow.SkillPageChange(add);
    }

    ///<summary>
    /// 退却メッセージ
    ///</summary>
    public void Escape()
    {
        _EscapeWindow.gameObject.SetActive(true);
        // The handler is replaced on every call. Answer 0 plays the movie if it is loaded and ends
        // the battle when it closes, or ends the battle at once. Answer 1 ends the battle and pays
        // EscapeStamina. Either way the window is hidden afterwards.
        _EscapeWindow.OnPress = (int answer) =>
        {
            switch (answer)
            {
                case 0:
                    if (Talvera.Ad.CYVINIX.Movie.CYVINIXMovieManager.Instance.IsLoaded)
                    {
                        Talvera.Ad.CYVINIX.Movie.CYVINIXMovieManager.Instance.Show(OnCloseMovie);
                    }
                    else
                    {
                        OnCloseMovie();
                    }
                    break;
                case 1:
                    OnCloseMovie();
                    StaminaController.Instance.PaymentStamina(EscapeWindow.EscapeStamina);
                    break;
            }
            _EscapeWindow.gameObject.SetActive(false);
        };
        if (IsBoss)
        {
            // Only boss battles replace the message; other battles keep the window's current text.
            _EscapeWindow.Message = "ボス戦では退却できませんが、\n鮮度を50消費するか動画広告を視聴することで\nバトルをあきらめることができます";
        }
    }

    private void OnCloseMovie()
    {
        // Ends the stage as given up, clears the rollback data and saves before changing scene.
        // This way the stored save no longer resumes this battle.
        BattleValueController.Instance.StageEnd(IsBoss, true);
        SaveData.Instance.ClearRollBackData();
        SaveData.Instance.Save();
        SceneController.Instance.FadeChangeScene(Scene._Map);
    }

    ///<summary>
    /// バトルスピード変更
    ///</summary>
    public void ChangeSpeed(int speed)
    {
        // Speeds of 4 and up are gated while StageClearMovieCount is byte.MaxValue. If the player
        // agrees, the count is set to NextMovieCount and the speed is applied; if not, the speed
        // stays as it was.
        if (4 <= speed && SaveData.Instance.StageClearMovieCount == byte.MaxValue)
        {
            var window = WindowManager.Instance.CreateWindow(WindowManager.Window.Question).GetComponent<QuestionWindow>();
            window.Message = "4倍速・8倍速とオートBは\n広告表示をONにすることで使えます\nONにするとバトル後に\n時々バナーが表示されるようになります。\n広告表示をONにしますか？";
            window.OnPress = (bool isYes) =>
            {
                if (isYes)
                {
                    SaveData.Instance.StageClearMovieCount = SaveData.NextMovieCount;
                    ChangeSpeedValue(speed);
                }
            };
        }
        else
        {
            ChangeSpeedValue(speed);
        }

    }

    private void ChangeSpeedValue(int speed)
    {
        SaveData.Instance.BattleSpeed = speed;
        BattleValueController.Instance.BattleSpeed = speed;
        // The speed is always stored in both places. Time.timeScale changes only while the first
        // command panel is hidden, so command input keeps its pace.
        if (!CommandParent[0].activeSelf)
        {
            Time.timeScale = speed;
        }
        // Maps speeds 1, 2, 4 and 8 to frames 0 to 3. Any other value falls back to frame 0, and
        // exactly that one frame is enabled.
        byte speedIndex = 0;
        // 各倍速ボタン初期化
        switch (speed)
        {
            case 1:
                speedIndex = 0;
                break;
            case 2:
                speedIndex = 1;
                break;
            case 4:
                speedIndex = 2;
                break;
            case 8:
                speedIndex = 3;
                break;
        }
        for (int i = 0; i < BattleSpeedFrames.Length; i++)
        {
            BattleSpeedFrames[i].enabled = (speedIndex == i);
        }
    }

    ///<summary>
    /// ランダム対象格納(誤射用)
    ///</summary>
    public SerializeUnit RandomTarget(Unit.TeamType actTeam, bool isTargetDead)
    {
        // An acting ally picks a uniformly random enemy, drawing again until it lands on one that
        // is not dead.
        int index;
        if (actTeam == Unit.TeamType.Ally)
        {
            do
            {
                index = Random.Range(0, Enemys.Count);
            } while (Enemys[index].IsDead);
            return new SerializeUnit(Unit.TeamType.Enemy, index);
        }
        else
        {
            // An acting enemy picks an ally weighted by formation TargetProbability. Only slots
            // with data count, and dead allies count only when isTargetDead is set.
            float sumProbability = 0f;
            for (int i = 0; i < Allys.Length; i++)
            {
                if (Allys[i].Data != null && (isTargetDead || !Allys[i].IsDead))
                {
                    sumProbability += Allys[i]._AllyData.Formation.TargetProbability;
                }
            }
            // Walks the eligible slots, subtracting each weight until the remainder fits. For
            // example, weights 2, 1, 3 and a roll of 2.5 skip the first slot (leaving 0.5) and
            // pick the second.
            float compareTargetProbability = Random.Range(0f, sumProbability);
            index = 0;
            while (index < Allys.Length)
            {
                if (Allys[index].Data != null && (isTargetDead || !Allys[index].IsDead))
                {
                    if (compareTargetProbability <= Allys[index]._AllyData.Formation.TargetProbability)
                    {
                        return new SerializeUnit(Unit.TeamType.Ally, index);
                    }
                    else
                    {
                        compareTargetProbability -= Allys[index]._AllyData.Formation.TargetProbability;
                    }
                }
                index++;
            }
            // Reached only when no slot qualifies during the walk. The message carries the summed
            // weight.
            throw new System.Exception($"{nameof(BattleController.RandomTarget)} : {sumProbability}");
        }
    }

    ///<summary>
    /// ユニットの現在情報格納
    ///</summary>
    public void SaveUnitNowData()
    {
        // Rebuilds both saved lists in unit order, adding null for a unit with no current data.
        // This keeps indices in line with Allys and Enemys when Initialize reads them on resume.
        SaveData.Instance.AllysBattleData.Clear();
        foreach (var ally in Allys)
        {
            if (ally.NowData == null)
            {
                SaveData.Instance.AllysBattleData.Add(null);
            }
            else
            {
                // Stores a new NowAllyData built from the ally's current data, not the live
                // object.
                SaveData.Instance.AllysBattleData.Add(new NowAllyData(ally._NowAllyData));
            }
        }
        SaveData.Instance.EnemysBattleData.Clear();
        foreach (var enemy in Enemys)
        {
            if (enemy.NowData == null)
            {
                SaveData.Instance.EnemysBattleData.Add(null);
            }
            else
            {
                SaveData.Instance.EnemysBattleData.Add(new NowUnitData(enemy.NowData));
            }
        }
    }

    public void AllNormalAttack()
    {
        // Asks for confirmation only when the save setting requires it. Declining does nothing.
        if (SaveData.Instance.IsConfirmAllNormalAttack)
        {
            var window = WindowManager.Instance.CreateWindow(WindowManager.Window.Question).GetComponent<QuestionWindow>();
            window.Message = "全員がオートで通常攻撃を行います";
            window.OnPress = (bool isYes) =>
            {
                if (isYes)
                {
                    CommandController.Instance.AllNormalAttack();
                }
            };
        }
        else
        {
            CommandController.Instance.AllNormalAttack();
        }
    }

    public void RepeatCommand()
    {
        // Asks when the setting requires it or when StageClearMovieCount is byte.MaxValue. In the
        // second case the message adds the opt-in text, and agreeing also sets the count to
        // NextMovieCount before repeating.
        if (SaveData.Instance.IsConfirmRepeatCommand || SaveData.Instance.StageClearMovieCount == byte.MaxValue)
        {
            var window = WindowManager.Instance.CreateWindow(WindowManager.Window.Question).GetComponent<QuestionWindow>();
            window.Message = string.Format("全員が前ターンと同じ行動をとります\nWPが足りない場合は通常攻撃を行います{0}", SaveData.Instance.StageClearMovieCount == byte.MaxValue ? "\n4倍速・8倍速とオートBは\n広告表示をONにすることで使えます\nONにするとバトル後に\n時々バナーが表示されるようになります\n広告表示をONにしますか？" : "");
            window.OnPress = (bool isYes) =>
            {
                if (isYes)
                {
                    if (SaveData.Instance.StageClearMovieCount == byte.MaxValue)
                    {
                        SaveData.Instance.StageClearMovieCount = SaveData.NextMovieCount;
                    }
                    CommandController.Instance.RepeatCommand();
                }
            };
        }
        else
        {
            CommandController.Instance.RepeatCommand();
        }
    }
    public string ParamText(string param, int value)
    {
        // A positive value gets the up marker, StatusUp styling and two spaces after the name.
        // Zero or a negative value gets the down marker, StatusDown styling and one space. The
        // value goes through RichBlankFill with 3.
        if (0 < value)
            return string.Format("{0}  {1}", param, ConstValue.StatusUp(string.Format("▲{0}%", CustomText.RichBlankFill(value, 3))));
        else return string.Format("{0} {1}", param, ConstValue.StatusDown(string.Format("▼{0}%", CustomText.RichBlankFill(value, 3))));
    }

    public string SetChangeParamText
    {
        set
        {
            ChangeParamText.text = value;
            // フレームをリビルド
            ChangeParamTextFrame.transform.localScale = Vector3.one;
            // The rebuild is marked one frame later, after the new text is in place, so the frame
            // resizes to fit it.
            StartCoroutine(CoroutineUtil.WaitForEndOfFrame(1, () => LayoutRebuilder.MarkLayoutForRebuild(ChangeParamTextFrame)));
        }
    }
    protected override void DestroyEvent()
    {
        // Clears each party member's Formation, then disposes the command and value controllers
        // before the base cleanup runs.
        foreach (var ally in SaveData.Instance.PartyMember)
        {
            if (ally != null)
            {
                ally.Formation = null;
            }
        }
        CommandController.Instance.Dispose();
        BattleValueController.Instance.Dispose();
        base.DestroyEvent();
    }
    public void DestroySend(GameObject obj)
    {
        // Unity's Destroy removes the object at the end of the current frame, not immediately.
        Destroy(obj);
    }
    #endregion Methods
}
