/*
 * Runs one battle turn in two passes. First it orders the queued commands by AGI with random
 * swaps, rolls every hit, critical and damage ahead of time, and stores the result list in
 * SaveData.SimulateCommands. Then it rewinds unit state and replays that stored list with
 * animations. After the replay it picks the outcome: an ally wipe opens a retry window, an enemy
 * wipe advances the wave or clears the stage (stat growth, rewards, unlocks), and otherwise it
 * saves and starts the next command input. All state is shared through the BattleController,
 * CommandController, SaveData and AppData singletons. Initialize must finish before IsConceive
 * runs, because IsConceive reads the tables that Initialize fills.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using UniRx.Async;

using UnityEngine;
using UnityEngine.UI;

using Util;
using Util.Arrays;
using Util.Singleton;
using Util.Tasks;
using Util.Integer;
using Util.Debugs;
using Util.Sounds;
using Util.Scenes;
using Util.UI;
using Talvera.Ad.CYVINIX.Movie;

/// <summary>
/// Reached through SingletonBase. The constructor reads SaveData.Instance, so the save singleton
/// has to be usable before this one is first touched.
/// </summary>
public class BattleValueController : Util.Singleton.SingletonBase<BattleValueController> {
	/// <summary>
	/// Rows of Threshold/Probability pairs. Lookups take the last row whose Threshold does not
	/// exceed the value, so rows must be in ascending Threshold order.
	/// </summary>
	private readonly List<ProbabilityData> ConceiveProbabilitys;
	/// <summary>
	/// Rows searched by BattlePowerThreshold in the same way. Each row carries a skill-key to
	/// weight map used for the weighted conceive pick.
	/// </summary>
	private readonly List<ConceiveSkillData> ConceiveSkills;

	/// <summary>
	/// 戦闘倍速
	/// </summary>
	public int BattleSpeed { get; set; }

	/// <summary>
	/// 戦闘のWaveの合計
	/// </summary>
	public byte SumWaveCount { get; set; }

	/// <summary>
	/// 味方が全滅したか
	/// </summary>
	private bool IsExtinctionAlly {
		// Returns true only when every ally reports IsDead. An empty Allys array also counts as
		// wiped out.
		get {
			foreach (Ally item in BattleController.Instance.Allys) {
				if (!item.IsDead) {
					return false;
				}
			}
			return true;
		}
	}
	/// <summary>
	/// 敵が全滅したか
	/// </summary>
	private bool IsExtinctionEnemy {
		get {
			foreach (Enemy item in BattleController.Instance.Enemys) {
				if (!item.IsDead) {
					return false;
				}
			}
			return true;
		}
	}

	/// <summary>
	/// 生存しているAlly
	/// </summary>
	private List<Unit> AliveAllys {
		// Builds a new list on each read, so adding to or removing from the result does not change
		// BattleController's arrays.
		get {
			List<Unit> list = new List<Unit>();
			foreach (Ally item in BattleController.Instance.Allys) {
				if (!item.IsDead) {
					list.Add(item);
				}
			}
			return list;
		}
	}

	/// <summary>
	/// 生存しているEnemy
	/// </summary>
	private List<Unit> AliveEnemys {
		get {
			List<Unit> list = new List<Unit>();
			foreach (Enemy item in BattleController.Instance.Enemys) {
				if (!item.IsDead) {
					list.Add(item);
				}
			}
			return list;
		}
	}

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public BattleValueController() {
		// BattleSpeed starts from the saved value and later becomes Time.timeScale for each turn.
		BattleSpeed = SaveData.Instance.BattleSpeed;
		ConceiveProbabilitys = new List<ProbabilityData>();
		ConceiveSkills = new List<ConceiveSkillData>();
	}

	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="cancel"></param>
	/// <returns></returns>
	public async UniTask Initialize(CancellationTokenSource cancel) {
		// Each CSV row becomes one entry. The two tables are loaded one after the other with the
		// same cancel source. The lists are never cleared, so a second call appends duplicate
		// rows.
		foreach (string row in CSVUtil.SplitRow(await CSVUtil.LoadCSVAsync(ProbabilityData.ConceiveProbabilityPath, cancel))) {
			ProbabilityData probability = new ProbabilityData(CSVUtil.SplitColumn(row));
			ConceiveProbabilitys.Add(probability);
		}
		foreach (string row in CSVUtil.SplitRow(await CSVUtil.LoadCSVAsync(ConceiveSkillData.CSVPath, cancel))) {
			ConceiveSkillData skill = new ConceiveSkillData(CSVUtil.SplitColumn(row));
			ConceiveSkills.Add(skill);
		}
	}

	/// <summary>
	/// ターンの初期化
	/// </summary>
	/// <param name="delay"></param>
	public void TurnInitialize(int delay = 100) {
		// Hides every command-selection object before the turn plays out.
		foreach (GameObject item in BattleController.Instance.CommandParent) {
			item.SetActive(false);
		}
		CombinationController.Instance.StopCutIn();
		// Speeds up all Unity time-driven animation by BattleSpeed. The end-of-battle branches set
		// it back to 1 before showing their windows.
		Time.timeScale = BattleSpeed;
		CancellationTokenSource cancel = new CancellationTokenSource();
		// Runs the turn under the TurnProgress task key, which is the key StageEnd uses to cancel
		// it.
		TaskController.Instance.TaskRun((int)ConstValue.TaskKey.TurnProgress, cancel, () => TurnProgress(cancel, delay));
	}

	/// <summary>
	/// 戦闘コマンドを進める
	/// </summary>
	/// <param name="cancel"></param>
	/// <param name="delay"></param>
	/// <returns></returns>
	public async UniTask TurnProgress(CancellationTokenSource cancel, int delay) {
		// Waits before anything moves, then lets each living ally's stand status update once per
		// turn.
		await UniTaskUtil.Delay(cancel, delay);
		foreach (Ally item in BattleController.Instance.Allys) {
			if (!item.IsDead) {
				item.StandStatus.ValuePhase();
			}
		}
		// The simulation runs only when no stored command list exists. A non-empty saved list is
		// replayed unchanged, so its random rolls are not redone.
		if (ArrayUtil.IsNullOrEmpty(SaveData.Instance.SimulateCommands)) {
			// Sorts a copy by current AGI, fastest first. OrderByDescending is stable, so equal
			// AGI keeps the input order. The shared list is then cleared and refilled in final
			// order.
			List<Act> commands = new List<Act>(CommandController.Instance.Commands).OrderByDescending(e => e.CharaData.Value.NowData.AGI).ToList();
			CommandController.Instance.Commands.Clear();
			while (0 < commands.Count) {
				// A defend command at the head of the remaining list is inserted at the very
				// front, ahead of everything already placed.
				if (commands[0]._ActData.Id == ActData.DiffenceId) {
					CommandController.Instance.Commands.Insert(0, commands[0]);
					commands.RemoveAt(0);
					continue;
				}

				int next;
				if (1 < commands.Count) {
					// Compares the head's AGI with the next command's AGI. Example: 60 vs 50 gives
					// 1.2, a 30% swap chance; 100 vs 50 gives 2.0, only 1%. A zero divisor makes
					// the float ratio infinite or NaN, and both fall to the 1% branch.
					float value = (float)commands[0].CharaData.Value.NowData.AGI / (float)commands[1].CharaData.Value.NowData.AGI;
					bool isSwap;
					if (value <= 1.1f) {
						isSwap = UnityEngine.Random.Range(0, 100) < 40;
					} else if (value <= 1.2f) {
						isSwap = UnityEngine.Random.Range(0, 100) < 30;
					} else if (value <= 1.3f) {
						isSwap = UnityEngine.Random.Range(0, 100) < 20;
					} else if (value <= 1.4f) {
						isSwap = UnityEngine.Random.Range(0, 100) < 10;
					} else {
						isSwap = UnityEngine.Random.Range(0, 100) < 1;
					}
					// On a swap the second command is placed now. The passed-over head stays first
					// and is compared again against the following command.
					next = isSwap ? 1 : 0;
				} else {
					next = 0;
				}
				CommandController.Instance.Commands.Add(commands[next]);
				commands.RemoveAt(next);
			}
			DebugLogPanel.AddLog("行動順");
			for (int i = 0; i < CommandController.Instance.Commands.Count; i++) {
				DebugLogPanel.AddLog($"{i + 1} : {CommandController.Instance.Commands[i].CharaData.Value.Data.Name} : {CommandController.Instance.Commands[i].CharaData.Value.NowData.AGI} :");
			}

			SelectableController.IsPress = true;
			// Starts an empty record that will receive every simulated command, whether or not it
			// could act.
			SaveData.Instance.SimulateCommands = new List<Act>();
			commands = new List<Act>(CommandController.Instance.Commands);
			// Snapshots unit state into SaveData's battle data lists. After simulation NowData is
			// restored from those lists, undoing the simulated damage.
			BattleController.Instance.SaveUnitNowData();
			bool isConceive = false;
			// The loop ends early once either side is wiped out, so later commands are never
			// recorded and playback stops at the same point.
			do {
				Act cmd = commands[0];
				// Defend is flagged during simulation so that CalculateDamage applies the 2/3
				// reduction to hits against this unit.
				if (cmd._ActData.Id == ActData.DiffenceId) cmd.CharaData.Value.IsDiffence = true;
				if (cmd.CharaData.Value.IsActionable && cmd._ActData.Id != ActData.DiffenceId) {
					// IsConceive may swap cmd._ActData for a newly learned skill and set
					// ConceiveId. Such a command skips cost payment in both passes.
					if (!isConceive && IsConceive(cmd)) {
						isConceive = true;
					}

					if (isConceive || cmd.CharaData.Value.PaymentCostSimulate(cmd._ActData.Cost)) {
						// Only Attack is handled. Any other skill type is logged and then treated
						// as Attack.
						switch (cmd._ActData._SkillType) {
							case ActData.SkillType.Attack:
								break;

							default:
								Debug.LogError("未実装！");
								goto case ActData.SkillType.Attack;
						}

						switch (cmd._ActData.Target) {
							case ActData.TargetType.EnemySingle:

								// SetTargetCount decides TargetCount, which caps the repeat hits
								// below.
								cmd._ActData.SetTargetCount();
								// If the chosen target is already dead, an ally attacker switches
								// to the lowest-index living enemy. An enemy attacker asks
								// RandomTarget with its own team, as the random-target case does.
								if (cmd.Targets[0].Value.IsDead) {
									if (cmd.CharaData.Value.Team == Unit.TeamType.Ally) {
										for (int i = 0; i < BattleController.Instance.Enemys.Count; i++) {
											if (!BattleController.Instance.Enemys[i].IsDead) {
												cmd.Targets[0] = new SerializeUnit(Unit.TeamType.Enemy, i);
												break;
											}
										}
									} else {
										cmd.Targets[0] = BattleController.Instance.RandomTarget(Unit.TeamType.Enemy, false);
									}
								}
								CalculateDamage(cmd, cmd.Targets[0].Value);
								// Repeat hits add a copy of Targets[0] before each calculation,
								// keeping Targets[i] and Results[i] aligned for playback.
								for (int i = 1; i < cmd._ActData.TargetCount; i++) {
									if (cmd.CharaData.Value.Team == Unit.TeamType.Ally && cmd.Targets[0].Value.IsDead || IsExtinctionAlly) {
										break;
									}

									cmd.Targets.Add(new SerializeUnit(cmd.Targets[0].Team, cmd.Targets[0].Index));
									CalculateDamage(cmd, cmd.Targets[i].Value);
								}
								break;

							case ActData.TargetType.EnemyAll:

								// An ally attacker rebuilds both lists from the living enemies.
								// The enemy side appends every ally slot that has Data, dead or
								// not. Dead targets get CalculateDamage's fixed 1-damage hit.
								if (cmd.CharaData.Value.Team == Unit.TeamType.Ally) {
									cmd.Targets.Clear();
									cmd.Results.Clear();
									for (int i = 0; i < BattleController.Instance.Enemys.Count; i++) {
										if (!BattleController.Instance.Enemys[i].IsDead) {
											cmd.Targets.Add(new SerializeUnit(Unit.TeamType.Enemy, i));
										}
									}
								} else {
									for (int i = 0; i < BattleController.Instance.Allys.Length; i++) {
										if (BattleController.Instance.Allys[i].Data != null) {
											cmd.Targets.Add(new SerializeUnit(Unit.TeamType.Ally, i));
										}
									}
								}
								// One Result is appended per target in order; playback pairs
								// Targets[k] with Results[k].
								foreach (SerializeUnit target in cmd.Targets) {
									CalculateDamage(cmd, target.Value);
								}
								break;

							case ActData.TargetType.EnemyRandom:

								// Every hit draws a fresh target, and hitting stops as soon as the
								// opposing side is wiped out. Each pass adds exactly one target,
								// so Targets[i] is always the one just added.
								cmd._ActData.SetTargetCount();
								cmd.Targets.Clear();
								cmd.Results.Clear();
								for (int i = 0; i < cmd._ActData.TargetCount; i++) {
									if (cmd.CharaData.Value.Team == Unit.TeamType.Ally ? IsExtinctionEnemy : IsExtinctionAlly) {
										break;
									}

									cmd.Targets.Add(BattleController.Instance.RandomTarget(cmd.CharaData.Value.Team, cmd.CharaData.Value.Team == Unit.TeamType.Enemy));
									CalculateDamage(cmd, cmd.Targets[i].Value);
								}
								break;

							case ActData.TargetType.Self:

								// Self uses whatever Targets[0] already holds, for example the
								// user placed there by IsConceive.
								CalculateDamage(cmd, cmd.Targets[0].Value);
								break;

							// Unknown target types are logged and handled as EnemySingle.
							default:
								Debug.LogError("未実装！");
								goto case ActData.TargetType.EnemySingle;
						}
					}
				}

				// Commands that could not act are stored too, so playback walks the same list and
				// reports cost failures itself.
				SaveData.Instance.SimulateCommands.Add(cmd);
				commands.RemoveAt(0);

				isConceive = false;

				await UniTaskUtil.Delay(cancel, 1);
			} while (0 < commands.Count && !IsExtinctionAlly && !IsExtinctionEnemy);

			// Puts back the snapshot taken before simulation, so the playback's Damage calls apply
			// the recorded results to the original values.
			for (int i = 0; i < BattleController.Instance.Allys.Length; i++) {
				BattleController.Instance.Allys[i].NowData = SaveData.Instance.AllysBattleData[i];
			}
			for (int i = 0; i < BattleController.Instance.Enemys.Count; i++) {
				BattleController.Instance.Enemys[i].NowData = SaveData.Instance.EnemysBattleData[i];
			}

			// Marks the battle as ongoing and saves the simulated results before any animation
			// plays, which fixes the turn's outcome.
			SaveData.Instance.IsBattling = true;
			SaveData.Instance.Save();

			SelectableController.IsPress = false;
		}
		// Playback works on a copy, so removing finished commands leaves SimulateCommands intact.
		CommandController.Instance.Commands = new List<Act>(SaveData.Instance.SimulateCommands);

		// Commands[0] is read before any check, so the list must be non-empty here.
		while (true) {
			Act cmd = CommandController.Instance.Commands[0];

			// 行動可能で かつ コストが払えるなら 垂れ流したのちに実行
			if (cmd.CharaData.Value.IsActionable) {
				// The defend flag is set again because the restore put NowData back.
				if (cmd._ActData.Id == ActData.DiffenceId) {
					cmd.CharaData.Value.IsDiffence = true;
				} else if (0 < cmd.ConceiveId || cmd.CharaData.Value.PaymentCost(cmd._ActData.Cost)) {
					// IsComplete is polled by WaitUntil below. The damage callbacks captured by
					// onComplete set it when the last hit lands.
					bool IsComplete = false;
					Action onComplete = null;
					Stand[] stands = null;

					// 閃き
					if (0 < cmd.ConceiveId) {
						// The conceive animation must report its end before the skill itself
						// starts.
						bool isEndConceive = false;
						cmd.CharaData.Value.StandAnime.Conceive(() => isEndConceive = true);
						LogController.Instance.Add($"{cmd.CharaData.Value.Data.Name}は{cmd._ActData.Name}を閃いた！");
						await UniTaskUtil.WaitUntil(() => isEndConceive, cancel);
					}

					switch (cmd._ActData._SkillType) {
						case ActData.SkillType.Attack:
							break;

						default:
							Debug.LogError("未実装！");
							goto case ActData.SkillType.Attack;
					}

					switch (cmd._ActData.Target) {
						case ActData.TargetType.EnemySingle:

							// The counter is captured by the closure. Each Damage callback
							// advances it and restarts the act animation on the next target with
							// the same onComplete, chaining the hits. With 3 hits: anim,
							// Damage(0), anim, Damage(1), anim, Damage(2), then IsComplete.
							int i = 0;
							stands = new Stand[] { cmd.Targets[i].Value.StandAnime };
							onComplete = () => {
								cmd.Targets[i].Value.Damage(cmd.Results[i], () => {
									++i;
									if (i < cmd.Targets.Count) {
										cmd.CharaData.Value.StandAnime.StartActAnime(cmd._ActData, new Stand[] { cmd.Targets[i].Value.StandAnime }, onComplete, false);
									} else {
										IsComplete = true;
									}
								});
							};
							LogController.Instance.Add($"{cmd.CharaData.Value.Data.Name}の{cmd._ActData.Name}! 対象 : {cmd.Targets[0].Value.Data.Name}");
							break;

						case ActData.TargetType.EnemyAll:

							// All targets share one animation, and each receives its hit at once
							// when it ends.
							stands = cmd.Targets.Select(e => e.Value.StandAnime).ToArray();
							onComplete = () => {
								int done = 0;
								for (int k = 0; k < cmd.Targets.Count; k++) {
									// Each target counts its finished hit, so the wait ends when
									// the last hit finishes.
									cmd.Targets[k].Value.Damage(cmd.Results[k], () => IsComplete = ++done == cmd.Targets.Count);
								}
							};
							LogController.Instance.Add($"{cmd.CharaData.Value.Data.Name}の{cmd._ActData.Name}!");
							break;

						case ActData.TargetType.EnemyRandom:

							// This counter needs its own name because all switch sections share
							// one variable scope. It chains hits exactly like the single-target
							// case.
							int j = 0;
							stands = new Stand[] { cmd.Targets[j].Value.StandAnime };
							onComplete = () => {
								cmd.Targets[j].Value.Damage(cmd.Results[j], () => {
									++j;
									if (j < cmd.Targets.Count) {
										cmd.CharaData.Value.StandAnime.StartActAnime(cmd._ActData, new Stand[] { cmd.Targets[j].Value.StandAnime }, onComplete, false);
									} else {
										IsComplete = true;
									}
								});
							};
							LogController.Instance.Add($"{cmd.CharaData.Value.Data.Name}の{cmd._ActData.Name}!");
							break;

						case ActData.TargetType.Self:

							stands = new Stand[] { cmd.Targets[0].Value.StandAnime };
							onComplete = () => {
								cmd.Targets[0].Value.Damage(cmd.Results[0], () => IsComplete = true);
							};
							LogController.Instance.Add($"{cmd.CharaData.Value.Data.Name}の{cmd._ActData.Name}! 対象 : {cmd.Targets[0].Value.Data.Name}");
							break;

						default:
							Debug.LogError("未実装！");
							goto case ActData.TargetType.EnemySingle;
					}

					// Counts one attack per executed non-defend action, not per hit. WaveEnd uses
					// the count in the weapon-mastery growth chance.
					if (cmd.CharaData.Team == Unit.TeamType.Ally) {
						((NowAllyData)cmd.CharaData.Value.NowData).AttackCount++;
					}
					// Starts the animation on the first set of stands, waits for the final
					// callback, then returns focus.
					cmd.CharaData.Value.StandAnime.StartActAnime(cmd._ActData, stands, onComplete, true);
					await UniTaskUtil.WaitUntil(() => IsComplete, cancel);
					cmd.CharaData.Value.StandAnime.ReturnFocus();
				} else {
					LogController.Instance.Add(cmd.CharaData.Value.Data.Name + "は" + cmd._ActData.Name + "のコストが払えなかった...");
				}
			}

			// The head is removed whether it acted or not. Playback ends on an empty list or on a
			// wipe, matching the simulation's stop rule.
			CommandController.Instance.Commands.RemoveAt(0);

			if (CommandController.Instance.Commands.Count <= 0 || IsExtinctionAlly || IsExtinctionEnemy) {
				break;
			}
		}

		// Ally wipe: time runs at normal speed for the window. Its handler is added each time this
		// branch runs.
		if (IsExtinctionAlly) {
			Time.timeScale = 1;
			BattleController.Instance.ExtinctionWindow.gameObject.SetActive(true);
			BattleController.Instance.ExtinctionWindow.OnPress += (int answer) => {
				switch (answer) {
					// Answer 0 plays a movie first when one is loaded and retries when it closes;
					// otherwise it retries at once.
					case 0:
						if (CYVINIXMovieManager.Instance.IsLoaded) {
							CYVINIXMovieManager.Instance.Show(RetryBattle);
						} else {
							RetryBattle();
						}
						break;

					// Answer 1 retries and pays the window's stamina cost.
					case 1:
						RetryBattle();
						StaminaController.Instance.PaymentStamina(ExtinctionAllyWindow.RetryStamina);
						break;

					// Answer 2 ends the stage, forgetting skills conceived in this run and
					// clearing the log, then goes back to the map.
					case 2:
						StageEnd(true, true);
						SceneController.Instance.FadeChangeScene(Scene._Map, null, SE._6_Extinction);
						break;
				}
				// Whatever the answer, rollback data is cleared and saved afterwards.
				SaveData.Instance.ClearRollBackData();
				SaveData.Instance.Save();
			};
			LogController.Instance.WaveEnd();
			SoundManager.Instance.StopBGM(false);
			SoundManager.Instance.PlaySE(SE._6_Extinction, false);
		} else if (IsExtinctionEnemy) {
			Time.timeScale = 1;
			// Waves remain while the current count is below the total. Example: wave 1 of 3 shows
			// "1 / 3" because the message is set before NextWave increments the count.
			if (SaveData.Instance.NowWaveCount < SumWaveCount) {
				BattleController.Instance.ClearWaveWindow.gameObject.SetActive(true);
				BattleController.Instance.ClearWaveWindow.Message = $"勝利しました {SaveData.Instance.NowWaveCount} / {SumWaveCount}";
				// Destroying the wave window reloads the battle scene for the next wave.
				BattleController.Instance.ClearWaveWindow.DestroyEvent += () => SceneController.Instance.FadeChangeScene(Scene._Battle);
				WaveEnd();
				NextWave();
				SaveData.Instance.Save();
				// Without wave wait, the buttons are hidden and the window destroys itself after a
				// delay, unless IsPress was already set.
				if (!SaveData.Instance.IsWaveWait) {
					Button[] buttons = BattleController.Instance.ClearWaveWindow.GetComponentsInChildren<Button>();
					for (int i = 0; i < buttons.Length; ++i) {
						buttons[i].gameObject.SetActive(false);
					}
					await UniTaskUtil.Delay(cancel, 700);
					if (!SelectableController.IsPress) {
						SelectableController.IsPress = true;
						UnityEngine.Object.Destroy(BattleController.Instance.ClearWaveWindow.gameObject);
					}
				}
			} else {
				// StageId is captured first because StageEnd resets it to -1. StageClear must run
				// before StageEnd, since StageEnd clears StageId and GetItem, which StageClear
				// reads.
				short stage = SaveData.Instance.StageId;
				WaveEnd();
				StageClear();
				StageEnd();
				if (stage != StageData.EndingStage) {
					SaveData.Instance.ClearRollBackData();
				}
				SaveData.Instance.Save();
				SoundManager.Instance.StopBGM(false);
				SoundManager.Instance.PlaySE(SE._4_Win, false);
			}
		} else {
			// Battle continues: clearing SimulateCommands makes the next turn simulate afresh, and
			// defend flags last only one turn.
			SaveData.Instance.SimulateCommands = null;
			BattleController.Instance.SaveUnitNowData();
			SaveData.Instance.Save();
			foreach (Ally ally in BattleController.Instance.Allys) {
				ally.IsDiffence = false;
			}
			foreach (Enemy enemy in BattleController.Instance.Enemys) {
				enemy.IsDiffence = false;
			}

			CommandController.Instance.TurnInitialize();
		}
	}

	/// <summary>
	/// 戦闘を仕切り直す
	/// </summary>
	private void RetryBattle() {
		// Restarts the stage from wave 1 and turn 0. The feaver flag is recomputed from network
		// time against its start.
		SaveData.Instance.NowWaveCount = 1;
		SaveData.Instance.Turn = 0;
		SaveData.Instance.SimulateCommands = null;
		SaveData.Instance.IsNowBattleFeaver = ((AppData.Instance.NetworkTime - SaveData.Instance.StartFeaver).TotalSeconds < FeaverController.FeaverSeconds);

		for (int i = 0; i < SaveData.Instance.AllysBattleData.Count; i++) {
			if (BattleController.Instance.Allys[i].Data != null) {
				// Each filled slot gets fresh battle data but keeps its ConceivedList, so StageEnd
				// can still forget those skills later.
				NowAllyData allyBattleData = new NowAllyData(BattleController.Instance.Allys[i]._AllyData);
				allyBattleData.ConceivedList = new List<int>(SaveData.Instance.AllysBattleData[i].ConceivedList);
				SaveData.Instance.AllysBattleData[i] = allyBattleData;
			}
		}
		// Enemy data is dropped so the battle scene builds new enemies. The save happens before
		// the scene change.
		SaveData.Instance.EnemysBattleData = null;

		SaveData.Instance.Save();
		SceneController.Instance.FadeChangeScene(Scene._Battle, null, SE._6_Extinction);
		LogController.Instance.Dispose();
	}

	/// <summary>
	/// ダメージ計算
	/// </summary>
	/// <param name="command"></param>
	/// <param name="target"></param>
	private void CalculateDamage(Act command, Unit target) {
		// A target already at 0 HP takes an automatic 1-damage hit with no roll, which keeps
		// Results aligned with Targets.
		if (target.NowData.HP <= 0) {
			command.Results.Add(new DamageResult {
				IsHit = true,
				Damage = 1
			});
			return;
		}

		// Hit chance in percent. Example: EquipHit 0, Hit 50, Dodge 30, skill Hit 100, no defend,
		// EquipAndFormationDodge 5 gives (90 + 20 × 0.08) = 91.6, floored to 91, minus 5 = 86. A
		// defending target scales the value by 2/3 before flooring.
		int percentage = Mathf.FloorToInt((90 + command.CharaData.Value.EquipHit + (command.CharaData.Value.Hit - target.Dodge) * 0.08f) * command._ActData.Hit / 100f * (target.IsDiffence ? 0.6666667f : 1f)) - target.EquipAndFormationDodge;
		DebugLogPanel.AddLog($"{command.CharaData.Value.Data.Name} → {target.Data.Name} : 命中率 : {percentage}%");
		// Range(0, 100) yields 0 to 99, so 86 means an 86% chance. Values of 100 or more always
		// hit, and 0 or less never hits.
		if (UnityEngine.Random.Range(0, 100) < percentage) {
			// ヒットした
			command.Results.Add(new DamageResult {
				IsHit = true
			});

			// クリティカル判定
			int criticalPercentage = Mathf.FloorToInt(Mathf.Max(command.CharaData.Value.CriticalBonus + (command.CharaData.Value.Critical - target.NowData.LUC) / 5f, 1f) * command._ActData.Critical / 100f * (target.IsDiffence ? 0.6666667f : 1f));
			// The critical chance just computed is at least 1 before skill and defend scaling.
			// Example: CriticalBonus 2, Critical 30, target LUC 20 gives 2 + 10/5 = 4, and skill
			// Critical 100 keeps it at 4%.
			DebugLogPanel.AddLog($"{command.CharaData.Value.Data.Name} → {target.Data.Name} : クリティカル率 : {criticalPercentage}%");
			command.Results.Last().IsCritical = UnityEngine.Random.Range(0, 100) < criticalPercentage;

			// 属性別攻撃力
			float resist = (command.CharaData.Team == Unit.TeamType.Ally && target.Team == Unit.TeamType.Enemy) ? ((EnemyData)target.Data).Resist[(int)((Ally)command.CharaData.Value)._AllyData.Weapon.WeaponType] / 100f : 1f;

			// ダメージ計算
			command.Results.Last().Damage = Mathf.Max(0, Mathf.FloorToInt(command.CharaData.Value.Attack * (100f - target.Diffence) / 100f * command._ActData.Damage / 100f * resist * UnityEngine.Random.Range(1f, 1.3f) * (command.Results.Last().IsCritical ? 1.5f : 1f) * (target.IsDiffence ? 0.6666667f : 1f)));
			// Resist comes from the enemy's table for the ally's weapon type, divided by 100, and
			// applies only to allies hitting enemies. Example: Resist 150 gives 1.5 and marks the
			// hit as weak.
			command.Results.Last().IsWeek = 1f < resist;
			// Simulated damage lands on NowData at once, so later simulated commands see the lower
			// HP until the restore.
			target.DamageSimulate(command.Results.Last().Damage);
		} else {
			command.Results.Add(new DamageResult {
				IsHit = false
			});
		}
	}

	/// <summary>
	/// Waveが終わった時の獲得ポイント計算
	/// </summary>
	private void WaveEnd() {
		List<ProbabilityData> growthTable = new List<ProbabilityData>();
		List<ProbabilityData> growthMasteryTable = new List<ProbabilityData>();

		{
			// Averages battle power and experience over all enemies in the wave. A lone enemy
			// scales experience by 0.75 and two enemies by 0.9; three or more leave it unchanged.
			float battlePower = 0, expPoint = 0;
			foreach (Enemy item in BattleController.Instance.Enemys) {
				battlePower += item.BattlePower;
				expPoint += ((EnemyData)item.Data).ExpPoint;
			}
			battlePower /= BattleController.Instance.Enemys.Count;
			expPoint /= BattleController.Instance.Enemys.Count;
			switch (BattleController.Instance.Enemys.Count) {
				case 1:
					expPoint *= .75f;
					break;

				case 2:
					expPoint *= .9f;
					break;
			}

			// Both growth tables are read from disk on every call.
			foreach (string row in CSVUtil.SplitRow(CSVUtil.LoadCSV(ProbabilityData.GrowthDataPath))) {
				growthTable.Add(new ProbabilityData(CSVUtil.SplitColumn(row)));
			}
			foreach (string row in CSVUtil.SplitRow(CSVUtil.LoadCSV(ProbabilityData.GrowthMasteryDataPath))) {
				growthMasteryTable.Add(new ProbabilityData(CSVUtil.SplitColumn(row)));
			}

			// Only living allies with SP above 0 roll for growth.
			foreach (Ally item in BattleController.Instance.Allys) {
				if (!item.IsDead && 0 < item._NowAllyData.SP) {
					// Example: thresholds 0, 1, 2 and index 1.5. The scan stops at row 2 and the
					// decrement picks row 1. An index above every threshold ends at Count and
					// picks the last row.
					float index = battlePower * expPoint / item.Data.BattlePower;
					int i = 0;
					for (; i < growthTable.Count; i++) {
						if (index < growthTable[i].Threshold) {
							break;
						}
					}
					i--;
					int j = 0;
					for (; j < growthMasteryTable.Count; j++) {
						if (index < growthMasteryTable[j].Threshold) {
							break;
						}
					}
					j--;

					DebugLogPanel.AddLog($"{item.Data.Name} : HP成長確率 : {growthTable[i].Probability * item._AllyData.GrowthHP / 100 * 3}({growthTable[i].Threshold})");
					DebugLogPanel.AddLog($"{item.Data.Name} : WP成長確率 : {growthTable[i].Probability * item._AllyData.GrowthWP / 100 * 3}({growthTable[i].Threshold})");
					DebugLogPanel.AddLog($"{item.Data.Name} : ちから成長確率 : {growthTable[i].Probability * item._AllyData.GrowthSTR / 100}({growthTable[i].Threshold})");
					DebugLogPanel.AddLog($"{item.Data.Name} : 器用さ成長確率 : {growthTable[i].Probability * item._AllyData.GrowthDEX / 100}({growthTable[i].Threshold})");
					DebugLogPanel.AddLog($"{item.Data.Name} : 素早さ成長確率 : {growthTable[i].Probability * item._AllyData.GrowthAGI / 100}({growthTable[i].Threshold})");
					DebugLogPanel.AddLog($"{item.Data.Name} : 体力成長確率 : {growthTable[i].Probability * item._AllyData.GrowthVIT / 100}({growthTable[i].Threshold})");
					DebugLogPanel.AddLog($"{item.Data.Name} : 精神力成長確率 : {growthTable[i].Probability * item._AllyData.GrowthWIL / 100}({growthTable[i].Threshold})");
					DebugLogPanel.AddLog($"{item.Data.Name} : うん成長確率 : {growthTable[i].Probability * item._AllyData.GrowthLUC / 100}({growthTable[i].Threshold})");
					DebugLogPanel.AddLog($"{item.Data.Name} : 武器成長確率 : {(growthMasteryTable[j].Probability + item._NowAllyData.AttackCount * item._AllyData.WeaponGrowthMasteryLv / 10000f)}({growthMasteryTable[j].Threshold})");

					// Each roll succeeds when Range(0f, 1f) is at or below the chance, so a chance
					// of 1 or more always succeeds. HP and WP chances are multiplied by 4.
					// Successes accumulate in the Grown fields until StageClear applies them.
					if (UnityEngine.Random.Range(0f, 1f) <= (growthTable[i].Probability * item._AllyData.GrowthHP / 100 * 4)) {
						item._NowAllyData.GrownHP++;
					}

					if (UnityEngine.Random.Range(0f, 1f) <= (growthTable[i].Probability * item._AllyData.GrowthWP / 100 * 4)) {
						item._NowAllyData.GrownWP++;
					}

					if (UnityEngine.Random.Range(0f, 1f) <= (growthTable[i].Probability * item._AllyData.GrowthSTR / 100)) {
						item._NowAllyData.GrownSTR++;
					}

					if (UnityEngine.Random.Range(0f, 1f) <= (growthTable[i].Probability * item._AllyData.GrowthDEX / 100)) {
						item._NowAllyData.GrownDEX++;
					}

					if (UnityEngine.Random.Range(0f, 1f) <= (growthTable[i].Probability * item._AllyData.GrowthAGI / 100)) {
						item._NowAllyData.GrownAGI++;
					}

					if (UnityEngine.Random.Range(0f, 1f) <= (growthTable[i].Probability * item._AllyData.GrowthVIT / 100)) {
						item._NowAllyData.GrownVIT++;
					}

					if (UnityEngine.Random.Range(0f, 1f) <= (growthTable[i].Probability * item._AllyData.GrowthWIL / 100)) {
						item._NowAllyData.GrownWIL++;
					}

					if (UnityEngine.Random.Range(0f, 1f) <= (growthTable[i].Probability * item._AllyData.GrowthLUC / 100)) {
						item._NowAllyData.GrownLUC++;
					}

					// Weapon mastery adds AttackCount × WeaponGrowthMasteryLv / 10000 to the
					// table's chance. Example: 20 attacks at level 5 add 0.01.
					if (UnityEngine.Random.Range(0f, 1f) <= (growthMasteryTable[j].Probability + item._NowAllyData.AttackCount * item._AllyData.WeaponGrowthMasteryLv / 10000f)) {
						item._NowAllyData.GrownMastery++;
					}
				}
			}
		}

		LogController.Instance.WaveEnd();
	}

	/// <summary>
	/// 次のWaveの準備をする
	/// </summary>
	private void NextWave() {
		// Prepares the next wave by clearing the simulation and enemy data, advancing the wave and
		// resetting the turn.
		SaveData.Instance.SimulateCommands = null;
		SaveData.Instance.EnemysBattleData = null;
		SaveData.Instance.NowWaveCount++;
		SaveData.Instance.Turn = 0;
		// One entry is rebuilt per ally slot, with null for empty slots, so indices stay aligned
		// with Allys.
		SaveData.Instance.AllysBattleData.Clear();
		foreach (Ally item in BattleController.Instance.Allys) {
			if (item.NowData == null) {
				SaveData.Instance.AllysBattleData.Add(null);
			} else {
				SaveData.Instance.AllysBattleData.Add(new NowAllyData(item._AllyData, item._NowAllyData, true));
			}
		}
	}

	/// <summary>
	/// 戦闘を終了する
	/// </summary>
	/// <param name="isForget"></param>
	public void StageEnd(bool isForget = false, bool isLogClear = false) {
		// Resets every battle field in SaveData; StageId -1 and Turn -1 mark that no battle is
		// running.
		SaveData.Instance.IsBattling = false;
		SaveData.Instance.SimulateCommands = null;
		SaveData.Instance.AllysBattleData = null;
		SaveData.Instance.EnemysBattleData = null;
		SaveData.Instance.StageId = -1;
		SaveData.Instance.NowWaveCount = 0;
		SaveData.Instance.Turn = -1;
		SaveData.Instance.IsNowBattleFeaver = false;
		SaveData.Instance.GetItem = null;

		List<string> logStack = new List<string>();
		// Slots are walked from last to first. Logs are inserted at the front, so they come out in
		// slot order.
		for (int i = BattleController.Instance.Allys.Length - 1; 0 <= i; --i) {
			Ally item = BattleController.Instance.Allys[i];
			if (item.Data != null) {
				// Ally SP is copied back to the roster. An ally at 0 or below is removed together
				// with its equipment links.
				item._AllyData.SP = item._NowAllyData.SP;
				if (item._AllyData.SP <= 0) { // 死亡
					// 装備外す
					if (0 <= item._AllyData.WeaponIndex) {
						// Equipment y holds the owner's roster index, and -1 means unequipped. The
						// removed ally's gear is released first.
						Vector2Int weapon = SaveData.Instance.HaveWeapon[item._AllyData.WeaponIndex];
						weapon.y = -1;
						SaveData.Instance.HaveWeapon[item._AllyData.WeaponIndex] = weapon;
					}
					if (0 <= item._AllyData.ArmorIndex) {
						Vector2Int armor = SaveData.Instance.HaveArmor[item._AllyData.ArmorIndex];
						armor.y = -1;
						SaveData.Instance.HaveArmor[item._AllyData.ArmorIndex] = armor;
					}
					foreach (int index in item._AllyData.AccessoryIndex) {
						if (0 <= index) {
							Vector2Int accessory = SaveData.Instance.HaveAccessory[index];
							accessory.y = -1;
							SaveData.Instance.HaveAccessory[index] = accessory;
						}
					}

					// Gear owned by allies stored after the removed one shifts its y down by one.
					// Example: removing roster entry 2 turns owner 3 into 2.
					for (int j = 0; j < SaveData.Instance.HaveWeapon.Count; j++) {
						if (SaveData.Instance.PartyIndex[i] < SaveData.Instance.HaveWeapon[j].y) {
							Vector2Int equip = SaveData.Instance.HaveWeapon[j];
							equip.y--;
							SaveData.Instance.HaveWeapon[j] = equip;
						}
					}
					for (int j = 0; j < SaveData.Instance.HaveArmor.Count; j++) {
						if (SaveData.Instance.PartyIndex[i] < SaveData.Instance.HaveArmor[j].y) {
							Vector2Int equip = SaveData.Instance.HaveArmor[j];
							equip.y--;
							SaveData.Instance.HaveArmor[j] = equip;
						}
					}
					for (int j = 0; j < SaveData.Instance.HaveAccessory.Count; j++) {
						if (SaveData.Instance.PartyIndex[i] < SaveData.Instance.HaveAccessory[j].y) {
							Vector2Int equip = SaveData.Instance.HaveAccessory[j];
							equip.y--;
							SaveData.Instance.HaveAccessory[j] = equip;
						}
					}

					// 加入してるキャラを削除
					SaveData.Instance.HaveAllys.RemoveAt(SaveData.Instance.PartyIndex[i]);
					// 編成してるキャラを削除
					for (int j = 0; j < SaveData.Instance.PartyIndex.Length; j++) {
						// Party slots pointing past the removed roster entry shift down to match
						// HaveAllys.RemoveAt, and the dead ally's slot becomes -1.
						if (SaveData.Instance.PartyIndex[i] < SaveData.Instance.PartyIndex[j]) {
							SaveData.Instance.PartyIndex[j]--;
						}
					}
					SaveData.Instance.PartyIndex[i] = -1;

					logStack.Insert(0, $"{item.Data.Name}が廃棄処分になりました");
				}

				// Forgetting removes each skill learned during this battle from the ally's skill
				// list.
				if (isForget) {
					foreach (int id in item._NowAllyData.ConceivedList) {
						item.Data.SkillList.Remove(id);
					}
				}
			}
		}

		// When the roster is empty, one ally from the CSV is added as the only member and placed
		// in party slot 0.
		if (SaveData.Instance.HaveAllys.Count == 0) {// 全員が死亡
			foreach (string item in CSVUtil.SplitRow(CSVUtil.LoadCSV(AllyData.AllyDataPath))) {
				AllyData data = new AllyData(CSVUtil.SplitColumn(item));
				if (data.Id == 24) {
					logStack.Add($"キャラが全て廃棄処分になったため\n{data.Name}が加入しました");
					SaveData.Instance.HaveAllys.Add(data);
					SaveData.Instance.PartyIndex[0] = 0;
					break;
				}
			}
		}

		if (0 < logStack.Count) {
			// All messages are joined into a single queued map message.
			MapController.LogStack.Enqueue(string.Join("\n", logStack));
		}

		// Cancels the turn and cut-in tasks by their keys. The log is cleared only on request.
		TaskController.Instance.CancelTask((int)ConstValue.TaskKey.TurnProgress);
		TaskController.Instance.CancelTask((int)ConstValue.TaskKey.CombinationCutIn);
		if (isLogClear) {
			LogController.Instance.Dispose();
		}
	}

	/// <summary>
	/// ステージをクリアした
	/// </summary>
	private void StageClear() {
		// ステージ報酬
		ClearStageData clearStageData = SaveData.Instance.GetClearStage(SaveData.Instance.StageId);
		// A first clear means no record yet or a record not yet marked cleared. A new record is
		// sized to the stage's item slot count.
		bool IsFirstClear = clearStageData == null || !clearStageData.IsClear;
		if (IsFirstClear) {
			bool isAdd;
			if (clearStageData == null) {
				clearStageData = new ClearStageData(SaveData.Instance.StageId, AppData.Instance.StageDatas[SaveData.Instance.StageId][SaveData.Instance.StageIndex].ItemType.Count);
				isAdd = true;
			} else {
				clearStageData.IsClear = true;
				isAdd = false;
			}

			// 報酬
			if (0 < AppData.Instance.StageDatas[SaveData.Instance.StageId][SaveData.Instance.StageIndex].FirstClearTicket) {
				// First-clear tickets and a formation not yet owned are granted and logged.
				GetItem(ConstValue.ItemType.Ticket, AppData.Instance.StageDatas[SaveData.Instance.StageId][SaveData.Instance.StageIndex].FirstClearTicket, ResultWindow.Instance.LogStack, true);
			}
			if (0 < AppData.Instance.StageDatas[SaveData.Instance.StageId][SaveData.Instance.StageIndex].FirstClearFormation && !SaveData.Instance.HaveFormation.Contains(AppData.Instance.StageDatas[SaveData.Instance.StageId][SaveData.Instance.StageIndex].FirstClearFormation)) {
				SaveData.Instance.HaveFormation.Add(AppData.Instance.StageDatas[SaveData.Instance.StageId][SaveData.Instance.StageIndex].FirstClearFormation);
				MapController.LogStack.Enqueue($"陣形：{AppData.Instance.FormationDatas[AppData.Instance.StageDatas[SaveData.Instance.StageId][SaveData.Instance.StageIndex].FirstClearFormation].Name}{ConstValue.Get}");
			}

			// ReleaseAlly and OpenTips are lazy iterators, so their work runs only when
			// string.Join enumerates them.
			string logStr = string.Join("\n", ReleaseAlly);
			if (!string.IsNullOrEmpty(logStr)) {
				MapController.LogStack.Enqueue(logStr);
			}

			if (1 < (int)AppData.Instance.StageDatas[SaveData.Instance.StageId][SaveData.Instance.StageIndex].FirstClearItemType) {
				GetItem(AppData.Instance.StageDatas[SaveData.Instance.StageId][SaveData.Instance.StageIndex].FirstClearItemType, AppData.Instance.StageDatas[SaveData.Instance.StageId][SaveData.Instance.StageIndex].FirstClearItemId, MapController.LogStack, true);
			}

			// エリア解放などなど
			foreach (List<StageData> stageList in AppData.Instance.StageDatas.Values) {
				// byte.MaxValue means no stage of this list unlocked. When several match, the last
				// matching index wins.
				byte index = byte.MaxValue;
				// Lists whose first stage is already cleared are skipped.
				if (!SaveData.Instance.IsClearStage(stageList[0].StageId)) {
					for (byte i = 0; i < stageList.Count; ++i) {
						StageData item = stageList[i];
						// A stage matches when the just-cleared stage is among its conditions and
						// it is not already the opened index.
						if (item.ReleaseCondition.Contains(SaveData.Instance.StageId) && (!SaveData.Instance.OpenStage.ContainsKey(stageList[0].StageId) || SaveData.Instance.OpenStage[stageList[0].StageId] != i)) {
							switch (item.ReleaseCondition.Count) {
								case 1:
									index = i;
									break;

								// Two conditions need the other stage cleared too. The current
								// stage is excluded explicitly because its clear record is only
								// added afterwards.
								case 2:
									bool isRelease = true;
									foreach (short stageId in item.ReleaseCondition) {
										if (stageId != SaveData.Instance.StageId && !SaveData.Instance.IsClearStage(stageId)) {
											isRelease = false;
										}
									}
									if (isRelease) {
										goto case 1;
									}
									break;
							}
						}
					}
				}

				if (index != byte.MaxValue) {
					// Multi-stage lists record the opened index. A first opening also flags the
					// area and stage as new. Single-stage lists only get the new flags.
					if (1 < stageList.Count) {
						if (SaveData.Instance.OpenStage.ContainsKey(stageList[0].StageId)) {
							SaveData.Instance.OpenStage[stageList[0].StageId] = index;
						} else {
							SaveData.Instance.OpenStage.Add(stageList[0].StageId, index);
							if (!SaveData.Instance.NewStageInArea.Contains(stageList[0].AreaId)) {
								SaveData.Instance.NewStageInArea.Add(stageList[0].AreaId);
							}
							SaveData.Instance.NewStageInStage.Add(stageList[0].StageId);
						}
					} else {
						if (!SaveData.Instance.NewStageInArea.Contains(stageList[0].AreaId)) {
							SaveData.Instance.NewStageInArea.Add(stageList[0].AreaId);
						}
						SaveData.Instance.NewStageInStage.Add(stageList[0].StageId);
					}
				}
			}

			if (isAdd) {
				SaveData.Instance.ClearStage.Add(clearStageData);
				// Keeps ClearStage sorted by StageId after the insert.
				SaveData.Instance.ClearStage.Sort((ClearStageData a, ClearStageData b) => a.StageId.CompareTo(b.StageId));
			}

			logStr = string.Join("\n", OpenTips);
			if (!string.IsNullOrEmpty(logStr)) {
				MapController.LogStack.Enqueue(logStr);
			}
		}


		// ステージアイテム
		for (int i = 0; i < AppData.Instance.StageDatas[SaveData.Instance.StageId][SaveData.Instance.StageIndex].ItemType.Count; i++) {
			// An item slot counts as obtained when any rare or normal pickup has z equal to that
			// slot. This runs on repeat clears too.
			if (SaveData.Instance.GetItem.GetRare.Where(e => e.z == i).Any() || SaveData.Instance.GetItem.GetNormal.Where(e => e.z == i).Any()) {
				clearStageData.IsGet[i] = true;
				GetItem(AppData.Instance.StageDatas[SaveData.Instance.StageId][SaveData.Instance.StageIndex].ItemType[i], AppData.Instance.StageDatas[SaveData.Instance.StageId][SaveData.Instance.StageIndex].ItemId[i], ResultWindow.Instance.LogStack, false);
			}
		}


		// 能力上昇
		foreach (Ally item in BattleController.Instance.Allys) {
			if (!item.IsDead && 0 < item._NowAllyData.SP) {
				if (0 < item._NowAllyData.GrownHP) {
					int before = item.Data.HP;
					// HP grows by ceil(GrownHP × 8 × BaseVIT / 50). Example: 2 growths at BaseVIT
					// 25 give +8. This uses BaseVIT before this loop raises VIT. A change is
					// logged only if the clamped value actually rose.
					item.Data.HP = IntegerTypeUtil.AddSafety(item.Data.HP, (short)Mathf.Ceil(item._NowAllyData.GrownHP * 8 * item.Data.BaseVIT / 50f), 1, AllyData.MaxHP);
					if (0 < item.Data.HP - before) {
						ResultWindow.Instance.LogStack.Enqueue($"{item.Data.Name}のHPが{ConstValue.StatusUp($"{before}→{item.Data.HP}")}にアップ！");
					}
				}

				if (0 < item._NowAllyData.GrownWP) {
					short before = item._AllyData.WP;
					// WP grows by ceil(GrownWP × 1.5 × BaseWIL / 50). Example: 1 growth at BaseWIL
					// 30 gives ceil(0.9) = 1.
					item._AllyData.WP = IntegerTypeUtil.AddSafety(item._AllyData.WP, (short)Mathf.Ceil(item._NowAllyData.GrownWP * 1.5f * item.Data.BaseWIL / 50f), (short)1, AllyData.MaxWP);
					if (0 < item._AllyData.WP - before) {
						ResultWindow.Instance.LogStack.Enqueue($"{item.Data.Name}のWPが{ConstValue.StatusUp($"{before}→{item._AllyData.WP}")}にアップ！");
					}
				}

				if (0 < item._NowAllyData.GrownSTR) {
					short before = item.Data.BaseSTR;
					// Base stats grow by their raw growth count, capped by the ally's per-stat
					// maximum.
					item.Data.BaseSTR = IntegerTypeUtil.AddSafety(item.Data.BaseSTR, item._NowAllyData.GrownSTR, (short)1, item._AllyData.MaxSTR);
					if (0 < item.Data.BaseSTR - before) {
						ResultWindow.Instance.LogStack.Enqueue($"{item.Data.Name}のちからが{ConstValue.StatusUp($"{before}→{item.Data.BaseSTR}")}にアップ！");
					}
				}

				if (0 < item._NowAllyData.GrownDEX) {
					short before = item.Data.BaseDEX;
					item.Data.BaseDEX = IntegerTypeUtil.AddSafety(item.Data.BaseDEX, item._NowAllyData.GrownDEX, (short)1, item._AllyData.MaxDEX);
					if (0 < item.Data.BaseDEX - before) {
						ResultWindow.Instance.LogStack.Enqueue($"{item.Data.Name}の器用さが{ConstValue.StatusUp($"{before}→{item.Data.BaseDEX}")}にアップ！");
					}
				}

				if (0 < item._NowAllyData.GrownAGI) {
					short before = item.Data.BaseAGI;
					item.Data.BaseAGI = IntegerTypeUtil.AddSafety(item.Data.BaseAGI, item._NowAllyData.GrownAGI, (short)1, item._AllyData.MaxAGI);
					if (0 < item.Data.BaseAGI - before) {
						ResultWindow.Instance.LogStack.Enqueue($"{item.Data.Name}の素早さが{ConstValue.StatusUp($"{before}→{item.Data.BaseAGI}")}にアップ！");
					}
				}

				if (0 < item._NowAllyData.GrownVIT) {
					short before = item.Data.BaseVIT;
					item.Data.BaseVIT = IntegerTypeUtil.AddSafety(item.Data.BaseVIT, item._NowAllyData.GrownVIT, (short)1, item._AllyData.MaxVIT);
					if (0 < item.Data.BaseVIT - before) {
						ResultWindow.Instance.LogStack.Enqueue($"{item.Data.Name}の体力が{ConstValue.StatusUp($"{before}→{item.Data.BaseVIT}")}にアップ！");
					}
				}

				if (0 < item._NowAllyData.GrownWIL) {
					short before = item.Data.BaseWIL;
					item.Data.BaseWIL = IntegerTypeUtil.AddSafety(item.Data.BaseWIL, item._NowAllyData.GrownWIL, (short)1, item._AllyData.MaxWIL);
					if (0 < item.Data.BaseWIL - before) {
						ResultWindow.Instance.LogStack.Enqueue($"{item.Data.Name}の精神力が{ConstValue.StatusUp($"{before}→{item.Data.BaseWIL}")}にアップ！");
					}
				}

				if (0 < item._NowAllyData.GrownLUC) {
					short before = item.Data.BaseLUC;
					item.Data.BaseLUC = IntegerTypeUtil.AddSafety(item.Data.BaseLUC, item._NowAllyData.GrownLUC, (short)1, item._AllyData.MaxLUC);
					if (0 < item.Data.BaseLUC - before) {
						ResultWindow.Instance.LogStack.Enqueue($"{item.Data.Name}のうんが{ConstValue.StatusUp($"{before}→{item.Data.BaseLUC}")}にアップ！");
					}
				}

				if (0 < item._NowAllyData.GrownMastery) {
					byte before = item._AllyData.WeaponMasteryLv;
					// The new level is written into MasteryLv at the equipped weapon's slot, then
					// read back through WeaponMasteryLv for the log.
					item._AllyData.MasteryLv[(int)item._AllyData.Weapon.WeaponType] = IntegerTypeUtil.AddSafety(item._AllyData.WeaponMasteryLv, item._NowAllyData.GrownMastery, (byte)1, AllyData.MaxMasteryLv);
					if (0 < item._AllyData.WeaponMasteryLv - before) {
						ResultWindow.Instance.LogStack.Enqueue($"{item.Data.Name}の{ConstValue.ToDisplayString(item._AllyData.Weapon.WeaponType)}Lvが{ConstValue.StatusUp($"{before}→{item._AllyData.WeaponMasteryLv}")}にアップ！");
					}
				}
			}
		}

		// The result window receives the stage id only on a first clear, and -1 otherwise.
		ResultWindow.Instance.Show(IsFirstClear ? SaveData.Instance.StageId : (short)-1);
	}

	/// <summary>
	/// アイテムをゲットした
	/// </summary>
	/// <param name="type"></param>
	/// <param name="countOrId"></param>
	/// <param name="logStack"></param>
	/// <param name="isFirst"></param>
	public void GetItem(ConstValue.ItemType type, int countOrId, Queue<string> logStack, bool isFirst) {
		// Tickets are logged only when GetTicket reports a positive amount.
		if (type == ConstValue.ItemType.Ticket) {
			int value = SaveData.Instance.GetTicket(countOrId);
			if (0 < value) {
				logStack.Enqueue($"{ConstValue.TicketName}×{value}枚{ConstValue.Get}{(isFirst ? "(初回獲得分)" : "")}");
			}
		} else if (SaveData.Instance.HaveWeapon.Count + SaveData.Instance.HaveArmor.Count + SaveData.Instance.HaveAccessory.Count < SaveData.HaveEquipMax) {
			EquipData equip = null;
			int index = 0;
			switch (type) {
				case ConstValue.ItemType.Weapon:
					equip = AppData.Instance.WeaponDatas[countOrId];
					index = SaveData.Instance.HaveWeapon.Count;
					// New gear is stored as (Id, -1), meaning unequipped. NewGetEquip records its
					// type and list index.
					SaveData.Instance.HaveWeapon.Add(new Vector2Int(equip.Id, -1));
					break;

				case ConstValue.ItemType.Armor:
					equip = AppData.Instance.ArmorDatas[countOrId];
					index = SaveData.Instance.HaveArmor.Count;
					SaveData.Instance.HaveArmor.Add(new Vector2Int(equip.Id, -1));
					break;

				case ConstValue.ItemType.Accessory:
					equip = AppData.Instance.AccessoryDatas[countOrId];
					index = SaveData.Instance.HaveAccessory.Count;
					SaveData.Instance.HaveAccessory.Add(new Vector2Int(equip.Id, -1));
					break;
			}
			SaveData.Instance.NewGetEquip.Add(new Vector2Int((int)type, index));
			logStack.Enqueue($"{equip.RarityAndName}{ConstValue.Get}");
		} else {
			// With no room left, the item is only named in a discard message.
			EquipData equip = null;
			switch (type) {
				case ConstValue.ItemType.Weapon:
					equip = AppData.Instance.WeaponDatas[countOrId];
					break;

				case ConstValue.ItemType.Armor:
					equip = AppData.Instance.ArmorDatas[countOrId];
					break;

				case ConstValue.ItemType.Accessory:
					equip = AppData.Instance.AccessoryDatas[countOrId];
					break;
			}
			logStack.Enqueue($"{equip.RarityAndName}を入手しましたが{(isFirst ? "" : "､")}\nこれ以上持てないため{(isFirst ? "\n" : "")}その辺に捨てました");
		}
	}

	/// <summary>
	/// 人物解放のLog
	/// </summary>
	/// <returns></returns>
	private IEnumerable<string> ReleaseAlly {
		get {
			// Yields one message per AllyId released by the current stage. Repeated rows for the
			// same AllyId are skipped.
			List<short> ids = new List<short>();
			foreach (string item in CSVUtil.SplitRow(CSVUtil.LoadCSV(AllyData.AllyDataPath))) {
				AllyData allyData = new AllyData(CSVUtil.SplitColumn(item));
				if (allyData.ReleaseStage == SaveData.Instance.StageId && !ids.Contains(allyData.AllyId)) {
					yield return $"ガチャから{allyData.Name}が出るようになりました";
					ids.Add(allyData.AllyId);
				}
			}
		}
	}

	/// <summary>
	/// Tipsの解放のLog
	/// </summary>
	private IEnumerable<string> OpenTips {
		get {
			// Enumerating marks matching tips as opened and new. The Contains check stops a second
			// enumeration from adding them again. The closing line appears only when a tip was
			// added.
			bool isAdd = false;
			foreach (TipsData item in AppData.Instance.TipsDatas.Values) {
				// 解放
				if (item.OpenStage == SaveData.Instance.StageId && !SaveData.Instance.OpenTips.Contains(item.Id)) {
					SaveData.Instance.OpenTips.Add(item.Id);
					SaveData.Instance.NewTips.Add(item.Id);
					isAdd = true;
					yield return $"Tips.{item.Id} {item.Title}";
				}
			}
			if (isAdd) {
				yield return "追加されました";
			}
		}
	}

	/// <summary>
	/// 閃きの判定
	/// </summary>
	/// <param name="data"></param>
	/// <returns></returns>
	public bool IsConceive(Act data) {
		// Only allies can conceive, and never while defending.
		if (data.CharaData.Team == Unit.TeamType.Ally && data._ActData.Id != ActData.DiffenceId) {
			// All-target actions are retargeted to the living enemies. Random actions draw random
			// living enemies until TargetCount is reached, and repeats are allowed. Other kinds
			// keep their current targets.
			switch (data._ActData.Target) {
				case ActData.TargetType.EnemyAll:
					data.Targets.Clear();
					for (int i = 0; i < BattleController.Instance.Enemys.Count; i++) {
						if (!BattleController.Instance.Enemys[i].IsDead) {
							data.Targets.Add(new SerializeUnit(Unit.TeamType.Enemy, i));
						}
					}
					break;
				case ActData.TargetType.EnemyRandom:
					data.Targets.Clear();
					data._ActData.SetTargetCount();
					do {
						int index = UnityEngine.Random.Range(0, BattleController.Instance.Enemys.Count);
						if (!BattleController.Instance.Enemys[index].IsDead) {
							data.Targets.Add(new SerializeUnit(Unit.TeamType.Enemy, index));
						}
					} while (data.Targets.Count < data._ActData.TargetCount);
					break;
			}

			// Only enemy targets add to the sums, but both are divided by the full target count.
			float battlePower = 0, expPoint = 0;
			foreach (SerializeUnit item in data.Targets) {
				if (item.Value.Team == Unit.TeamType.Enemy) {
					battlePower += item.Value.BattlePower;
					expPoint += ((EnemyData)item.Value.Data).ConceivePoint;
				}
			}
			battlePower /= data.Targets.Count;
			expPoint /= data.Targets.Count;
			// Chance = (avg power × avg ConceivePoint × ConceiveBonus + WIL × 0.005) / own
			// BattlePower, then mapped to a table row by threshold.
			float ConceiveProbability = (battlePower * expPoint * ((NowAllyData)data.CharaData.Value.NowData).ConceiveBonus + data.CharaData.Value.NowData.WIL * 0.005f) / data.CharaData.Value.BattlePower;
			int probabilityIndex = 0;
			for (; probabilityIndex < ConceiveProbabilitys.Count; probabilityIndex++) {
				if (ConceiveProbability < ConceiveProbabilitys[probabilityIndex].Threshold) {
					break;
				}
			}
			probabilityIndex--;
			// An ally with no skills yet gets 8× the table chance, a normal attack 1.1×, and
			// feaver 2×. Example: 0.02 becomes 0.16, and 0.176 on a normal attack.
			float probability = 0 < data.CharaData.Value.SkillDatas.Count ? ConceiveProbabilitys[probabilityIndex].Probability : ConceiveProbabilitys[probabilityIndex].Probability * 8;
			if (data._ActData.Id == ActData.NormalAttackId) {
				probability *= 1.1f;
			}
			if (SaveData.Instance.IsNowBattleFeaver) {
				probability *= 2;
			}

			DebugLogPanel.AddLog($"{data.CharaData.Value.Data.Name} : 閃き確率 : {probability}({ConceiveProbabilitys[probabilityIndex].Threshold})");

			if (UnityEngine.Random.Range(0f, 1f) <= probability) {
				// The skill table row is chosen by average enemy battle power, using the same
				// threshold scan.
				int skillIndex = 0;
				for (; skillIndex < ConceiveSkills.Count; skillIndex++) {
					if (battlePower < ConceiveSkills[skillIndex].BattlePowerThreshold) {
						break;
					}
				}
				skillIndex--;
				float total = 0;
				ConstValue.MasteryType weapon = ((AllyData)data.CharaData.Value.Data).Weapon.WeaponType;
				// Only weights for skills that exist for the ally's weapon type take part in the
				// draw.
				Dictionary<int, float> Probability = ConceiveSkills[skillIndex].Probability.Where(pair => BattleController.Instance.ActDatas[weapon].ContainsKey(pair.Key)).ToDictionary(pair => pair.Key, pair => pair.Value);
				if (0 < Probability.Count) {
					foreach (var item in Probability.Values) {
						total += item;
					}
					// Walks the weights and subtracts each one until the roll fits. Example:
					// weights 3 and 1 with roll 3.5 pass the first (3.5 > 3) and pick the second
					// (0.5 ≤ 1).
					float roll = UnityEngine.Random.Range(0, total);
					foreach (var item in Probability) {
						if (roll <= item.Value) {
							// Drawing an already known skill ends the attempt with no conceive
							// rather than drawing again.
							if (data.CharaData.Value.Data.SkillList.Contains(BattleController.Instance.ActDatas[weapon][item.Key].Id)) {
								return false;
							}

							ActData add = BattleController.Instance.ActDatas[weapon][item.Key];
							data.ConceiveId = add.Id;
							// The skill is recorded in the skill list, this battle's ConceivedList
							// and the saved battle data, so StageEnd or RetryBattle can track it.
							// The command is then switched to the new skill.
							data.CharaData.Value.Data.SkillList.Add(add.Id);
							((Ally)data.CharaData.Value)._NowAllyData.ConceivedList.Add(add.Id);
							SaveData.Instance.AllysBattleData[data.CharaData.Index].ConceivedList.Add(add.Id);
							data.CharaData.Value.SkillDatas.Add(add);
							data._ActData = add;

							// Targets are reshaped for the new skill. A single-target skill takes
							// the first living enemy, a self-target skill its user, and other kinds
							// start empty, so simulation fills them in again.
							if (add.Target== ActData.TargetType.EnemySingle && 1 != data.Targets.Count) {
								data.Targets.Clear();

								for (int i = 0; i < BattleController.Instance.Enemys.Count; i++) {
									if (!BattleController.Instance.Enemys[i].IsDead) {
										data.Targets.Add(new SerializeUnit(Unit.TeamType.Enemy, i));
										break;
									}
								}
							} else if(add.Target != ActData.TargetType.EnemySingle || 1 != data.Targets.Count) {
								data.Targets.Clear();
								if (add.Target == ActData.TargetType.Self) data.Targets.Add(new SerializeUnit(Unit.TeamType.Ally, data.CharaData.Index));
							}

							// Returning true makes TurnProgress skip the cost payment, and
							// playback shows the conceive animation through ConceiveId.
							return true;
						}

						roll -= item.Value;
					}
				}
			}
		}

		return false;
	}
}
