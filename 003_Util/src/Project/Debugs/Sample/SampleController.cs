/*
 * Debug screen that loads act definitions from a CSV, lists those with non-default presentation,
 * and replays the selected act's battle animation on sample units. StartAnime builds an Act with
 * placeholder targets and fixed one-damage hits. Anime then chains the actor's act animation with
 * per-target damage popups. It raises OnCompleteAnime once that chain reports completion. The
 * static Instance, set in Start, is how SampleSerializeUnit turns a team and index into the live
 * Ally or Enemys entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Util.Layout.Element;
using Util;
using UnityEngine;
using UnityEngine.Events;
using Util.Sounds;

namespace Project.Debugs.Sample
{
	public class SampleController : ScrollElementsControllerBase<SampleActElement, ActData>
	{
		/// <summary>
		/// SampleSerializeUnit.Value reads Ally and Enemys through this, so units cannot be
		/// resolved before Start has run.
		/// </summary>
		public static SampleController Instance;
		public Enemy[] Enemys;
		public Ally Ally;
		public SampleActElement SelectData;
		[SerializeField] private UnityEvent OnCompleteAnime;
		[SerializeField] private GameObject ActList;
		/// <summary>
		/// Every loaded act keyed by Id, including acts left out of the list; SetData looks the
		/// selected act up here.
		/// </summary>
		private readonly Dictionary<int, ActData> ActDatas = new Dictionary<int, ActData>();

		void Start()
		{
			Instance = this;
			InitLoad();
		}

		protected override IEnumerator SetElementDatas()
		{
			yield return null;
			List<string> rows = CSVUtil.SplitRow(CSVUtil.LoadCSV("CSV/ActData"));
			foreach (var row in rows)
			{
				ActData data = new ActData(CSVUtil.SplitColumn(row));
				// Dictionary.Add throws on a repeated Id, so act Ids in the CSV must be unique.
				ActDatas.Add(data.Id, data);
				// An act is listed only if it differs from the plain presentation in anime,
				// effect, image or speed; a Normal/None/Weapon act at speed 1 is stored but not
				// listed.
				if (data.AnimeId != ActData.AnimeType.Normal
				    || data.EffectId != ActData.EffectType.None
				    || data.ImageId != ActData.ImageType.Weapon
				    || data.AnimeSpeed != 1)
				{
					ElementDatas.Add(data);
				}
			}
			// At least one act must pass the filter, otherwise indexing ElementDatas[0] throws.
			SelectData.SetData(ElementDatas[0]);
			ActList.SetActive(false);
		}

		public float ChangeSpeed
		{
			set
			{
				// Scales game time globally, which also scales the one-second WaitForSeconds in
				// Damage; at 0.5 it lasts two real seconds.
				Time.timeScale = value;
			}
		}

		public void StartAnime()
		{
			StartCoroutine(Anime(SetData(SelectData.Data.Id)));
		}

		private Act SetData(int actId)
		{
			ActData actData = ActDatas[actId];
			List<SerializeUnit> targets = new List<SerializeUnit>();
			// SortNo 0 makes the ally the actor and enemy 0 the target; any other SortNo swaps the
			// sides. Only EnemySingle and Self get a target here; other types start with an empty
			// list.
			switch (ActDatas[actId].Target)
			{
				case ActData.TargetType.EnemySingle:
				case ActData.TargetType.Self:
					targets.Add(new SampleSerializeUnit(ActDatas[actId].SortNo == 0
						? Unit.TeamType.Enemy
						: Unit.TeamType.Ally, 0));
					break;
			}
			Act command = new Act
			{
				CharaData = new SampleSerializeUnit(ActDatas[actId].SortNo == 0
					? Unit.TeamType.Ally
					: Unit.TeamType.Enemy, 0),
				Targets = targets,
				Results = new List<DamageResult>(),
				_ActData = actData,
				ConceiveId = -1
			};
			// Every skill type takes the same branch, and every result is a placeholder hit of 1
			// damage.
			switch (command._ActData._SkillType)
			{
				case ActData.SkillType.Attack:
				default:
				{
					switch (command._ActData.Target)
					{
						case ActData.TargetType.EnemySingle:
							// SingleだがBattleAnimeの仕様上複数回StartAnimeが走らないようにダメージ分ループさせる
							command._ActData.SetTargetCount();
							command.Results.Add(new DamageResult()
							{
								IsHit = true,
								Damage = 1
							});
							for (int i = 1; i < command._ActData.TargetCount; i++)
							{
								command.Targets.Add(new SampleSerializeUnit(command.Targets[0].Team, command.Targets[0].Index));
								command.Results.Add(new DamageResult()
								{
									IsHit = true,
									Damage = 1
								});
							}
							break;
						case ActData.TargetType.EnemyAll:
							// An ally actor hits every enemy index from 0 to Enemys.Length - 1; an
							// enemy actor hits only the single ally.
							if (command.CharaData.Value.Team == Unit.TeamType.Ally)
							{
								command.Targets.Clear();
								command.Results.Clear();
								for (int i = 0; i < Enemys.Length; i++)
								{
									command.Targets.Add(new SampleSerializeUnit(Unit.TeamType.Enemy, i));
									command.Results.Add(new DamageResult()
									{
										IsHit = true,
										Damage = 1
									});
								}
							}
							else
							{
								command.Targets.Add(new SampleSerializeUnit(Unit.TeamType.Ally, 0));
								command.Results.Add(new DamageResult()
								{
									IsHit = true,
									Damage = 1
								});
							}
							break;
						case ActData.TargetType.EnemyRandom:
							command._ActData.SetTargetCount();
							command.Targets.Clear();
							command.Results.Clear();
							for (int i = 0; i < command._ActData.TargetCount; i++)
							{
								// 行動者が味方なら敵を攻撃
								if (command.CharaData.Value.Team == Unit.TeamType.Ally)
								{
									// Integer Random.Range excludes the upper bound, so the index
									// stays inside Enemys; the same enemy can be picked more than
									// once.
									command.Targets.Add(new SampleSerializeUnit(Unit.TeamType.Enemy, UnityEngine.Random.Range(0, Enemys.Length)));
									command.Results.Add(new DamageResult()
									{
										IsHit = true,
										Damage = 1
									});
								}
								// 行動者が敵なら味方を攻撃
								else
								{
									command.Targets.Add(new SampleSerializeUnit(Unit.TeamType.Ally, 0));
									command.Results.Add(new DamageResult()
									{
										IsHit = true,
										Damage = 1
									});
								}
								command.Results.Add(new DamageResult()
								{
									IsHit = true,
									Damage = 1
								});
							}
							break;
						default:
							// Self and any other target type share the EnemySingle path.
							goto case ActData.TargetType.EnemySingle;
					}
				}
					break;
			}
			return command;
		}

		private IEnumerator Anime(Act command)
		{
			var IsComplete = false;
			System.Action onComplete = null;
			Stand[] standAnimes = null;
			switch (command._ActData._SkillType)
			{
				case ActData.SkillType.Attack:
				default:
				{
					switch (command._ActData.Target)
					{
						case ActData.TargetType.EnemySingle:
							{
								// The callback captures i and advances it after each Damage
								// finishes. It then passes itself back to StartActAnime, so the
								// actor's animation replays once for each remaining target. After
								// the last target, it sets IsComplete.
								int i = 0;
								standAnimes = new[] { command.Targets[i].Value.StandAnime };
								onComplete = () =>
								{
									StartCoroutine(Damage(command.Targets[i].Value.StandAnime,
										command.Results[i],
										() =>
										{
											i++;
											if (i < command.Targets.Count)
											{
												command.CharaData.Value.StandAnime.StartActAnime(command._ActData,
												new[] { command.Targets[i].Value.StandAnime }, onComplete, false);
											}
											else
											{
												IsComplete = true;
											}
										}));
								};
							}
							break;
						case ActData.TargetType.EnemyAll:
							{
								// One animation call covers all targets, and onComplete starts
								// every damage popup at once; whichever finishes first sets
								// IsComplete, and each waits the same one second.
								standAnimes = command.Targets.Select(e => e.Value.StandAnime).ToArray();
								onComplete = () =>
								{
									for (int i = 0; i < command.Targets.Count; i++)
									{
										StartCoroutine(Damage(command.Targets[i].Value.StandAnime,
											command.Results[i],
											() =>
											{
												IsComplete = true;
											}));
									}
								};
							}
							break;
						case ActData.TargetType.EnemyRandom:
							{
								int i = 0;
								standAnimes = new[] { command.Targets[i].Value.StandAnime };
								onComplete = () =>
								{
									StartCoroutine(Damage(command.Targets[i].Value.StandAnime,
										command.Results[i],
										() =>
										{
											i++;
											if (i < command.Targets.Count)
											{
												command.CharaData.Value.StandAnime.StartActAnime(command._ActData,
													new[] { command.Targets[i].Value.StandAnime }, onComplete, false);
											}
											else
											{

												IsComplete = true;
											}
										}));
								};
							}
							break;
						default:
							goto case ActData.TargetType.EnemySingle;
					}
				}
					break;
			}
			// 行動ログを追加
			LogController.Instance.Add($"{command._ActData.Name}");
			// The first pass starts here with true; later passes in the sequential chains start
			// from the callbacks with false.
			command.CharaData.Value.StandAnime.StartActAnime(command._ActData, standAnimes, onComplete, true);
			// アニメーション待機
			yield return new WaitUntil(() => IsComplete);
			OnCompleteAnime.Invoke();
		}

		// ダメージ演出
		private IEnumerator Damage(Stand StandAnime, DamageResult result, Action onComplete)
		{
			// 対象に当たっているならダメージログを表示して
			if (result.IsHit)
			{
				// A non-critical hit of 1 logs 誰かに1のダメージ; a damage of 0 or below logs the
				// deflected message instead.
				LogController.Instance.Add($"{(result.IsCritical ? "クリティカル！" : "")}誰か{(result.Damage <= 0 ? $"への攻撃は弾かれた..." : $"に{result.Damage}のダメージ")}");
				StandAnime.Damage.text = result.Damage.ToString();
				SoundManager.Instance.PlaySE(SE._3_Hit);
			}
			// 外しているならMissと表示して
			else
			{
				LogController.Instance.Add("Miss!!");
				StandAnime.Damage.text = "Miss!!";
			}
			// 1秒表示して完了を通知
			yield return new WaitForSeconds(1f);
			// In Anime this advances the sequential chain or sets the completion flag.
			onComplete.Invoke();
		}
	}
}
