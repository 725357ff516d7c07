/*
 * Runs the party and status screen. On load it fetches missing ally faces and builds one
 * StatusIcon per owned ally: party members go into the fixed PartyIconParents and the rest into
 * newly created bench slots. Empty party placeholders are added too, then combination data and the
 * act CSV are loaded and the list is sorted. SaveData.Instance (HaveAllys, PartyIndex,
 * PartyMember) and the StatusIcons and BenchIconParent lists are shared state. Member swaps,
 * discards and detail-view paging all change these lists, then re-sort and refresh battle power
 * and combinations. _NowState, set through SetNowState, controls the button tints and clears any
 * pending selection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;
using Util;
using Util.Arrays;
using Util.Singleton;
using Util.Tasks;
using Util.UI;
using Util.UI.Buttons;
using WindowEnum = WindowManager.Window;
using NowLoad = NowLoadingWindow;

public class StatusController : SingletonMonoBehaviour<StatusController>
{

		public GameObject AllyListParent;

		[SerializeField]
		private Text SumBattlePower = null;

		[SerializeField]
		private Text AllyCount = null;

		[SerializeField]
		private GameObject FacePrefab = null;

		[SerializeField]
		private Transform BenchParent = null;

		public PartyIconParent[] PartyIconParents = null;

		[SerializeField]
		private CombinationElementController Combinations = null;

		[SerializeField]
		private Button GotoMap = null;

		[SerializeField]
		private Image ChangePartyButton = null;

		[SerializeField]
		private Image ShowStatusButton = null;

		/// <summary>並び変えのボタン</summary>
		[SerializeField]
		private CustomToggle[] SortButtons = null;

		/// <summary>並び順</summary>
		private SortType NowSort;

		[SerializeField]
		private Toggle DisplayNameToggle = null;

		/// <summary>
		/// Bench slot transforms. After Sort, the bench icon at StatusIcons[k] is placed under
		/// BenchIconParent[k], so this list must hold exactly one entry per bench icon.
		/// </summary>
		private readonly List<Transform> BenchIconParent = new List<Transform>();

		/// <summary>
		/// Every icon on the screen, including party placeholders whose Data is null; Sort replaces
		/// this list with a newly ordered one.
		/// </summary>
		private List<StatusIcon> StatusIcons = new List<StatusIcon>();

		/// <summary>
		/// Keyed by act Id. Only non-enemy acts with a positive SortNo are kept, and Add throws if
		/// two such rows share an Id.
		/// </summary>
		public readonly Dictionary<int, ActData> SkillDatas = new Dictionary<int, ActData>();

		/// <summary>現在見ているアイコンのリストでの連番</summary>
		private int NowDisplayIndex = 0;

		/// <summary>ステータス画面のステータス</summary>
		public NowState _NowState { get; set; } = NowState.ShowStatus;

		public StatusIcon SelectIcon { get; private set; } = null;

		#region 廃棄処分
		/// <summary>廃棄に使う鮮度を表示するトグルボタン</summary>
		[SerializeField]
		private CustomToggle DustTogge = null;

		/// <summary>廃棄をキャンセルするボタン</summary>
		[SerializeField]
		private CustomButton DustShootCancel = null;

		/// <summary>
		/// HaveAllys indices (the icons' Acquisition values) currently marked for discarding.
		/// </summary>
		public readonly List<int> DustIndex = new List<int>();
		#endregion

		/// <summary>現在のステータス画面の状態</summary>
		public enum NowState
		{
				ShowStatus,
				ChangeParty,
				ChangeFormation,
				DustShoot
		}

		/// <summary>並びかえの種類</summary>
		public enum SortType
		{
				Acquisition,
				BattlePower,
				STR,
				DEX,
				AGI,
				VIT,
				WIL,
				LUC
		}

		protected override void Initialize()
		{
				base.Initialize();
				var cancel = new CancellationTokenSource();
				TaskController.Instance.TaskRun((int)ConstValue.TaskKey.LoadStatus, cancel, async () =>
				{
						var sumBattlePower = 0;
						// Only allies without a face are requested, keyed by AllyId. The key check
						// stops Dictionary.Add from throwing when several owned allies share one
						// AllyId.
						var paths = new Dictionary<int, string>();
						foreach (var ally in SaveData.Instance.HaveAllys)
						{
								if (ally.Face == null && !paths.ContainsKey(ally.AllyId))
								{
										paths.Add(ally.AllyId, ally.FacePath);
								}
						}
						var faces = await ResourcesUtil.LoadAsync<int, Sprite>(paths, cancel);

						// Walks owned allies from the last index down; i is passed to
						// StatusIcon.Initialize as the ally's index, and Sort later replaces this
						// reverse order.
						for (var i = SaveData.Instance.HaveAllys.Count - 1; 0 <= i; i--)
						{
								if (SaveData.Instance.HaveAllys[i].Face == null)
								{
										SaveData.Instance.HaveAllys[i].Face = faces[SaveData.Instance.HaveAllys[i].AllyId];
								}
								var iconParent = (GameObject)null;
                // An ally whose index appears in a party slot uses that slot's fixed parent and
                // adds its battle power to the shown total; otherwise it gets a new bench slot
                // below.
                for (var party = 0; party < SaveData.Instance.PartyIndex.Length; party++)
                {
                    if (SaveData.Instance.PartyIndex[party] == i)
                    {
                        iconParent = PartyIconParents[party].gameObject;
                        sumBattlePower += SaveData.Instance.PartyMember[party].BattlePower;
                        PartyIconParents[party].SetData(SaveData.Instance.PartyMember[party]);
                        break;
                    }
                }
								if (iconParent == null)
								{
										iconParent = Instantiate(FacePrefab, BenchParent);
										this.BenchIconParent.Add(iconParent.transform);
								}
								this.StatusIcons.Add(iconParent.GetComponentInChildren<StatusIcon>());
								this.StatusIcons.Last().Initialize(SaveData.Instance.HaveAllys[i], i);
								iconParent = null;
						}

						// Unfilled party slots still hold an icon with null Data; it is listed so
						// it takes part in sorting and can be picked as a swap target.
						foreach (var party in this.PartyIconParents)
						{
								var icon = party._StatusIcon;
								if (icon.Data == null)
								{
										this.StatusIcons.Add(icon);
								}
						}
						SumBattlePower.text = sumBattlePower.ToString();

						DisplayAllyCount();

						await AppData.Instance.LoadCombinationDatas(cancel);

						Combinations.Show(AppData.Instance.CombinationDatas.Where(pair => pair.Value.IsInvocation(SaveData.Instance.PartyMember)).Select(pair => pair.Value).ToList());
						// The map button is enabled when at least one slot holds an ally (index 0
						// or more). If none does, it keeps its current value and the screen opens
						// in ChangeParty.
						foreach (var index in SaveData.Instance.PartyIndex)
						{
								if (0 <= index)
								{
										GotoMap.interactable = true;
										break;
								}
						}
						SetNowState(GotoMap.interactable ? NowState.ShowStatus : NowState.ChangeParty);

						var actCsv = await CSVUtil.LoadCSVAsync("CSV/ActData", cancel);
						foreach (var rowData in CSVUtil.SplitRow(actCsv, true))
						{
								var skill = new ActData(CSVUtil.SplitColumn(rowData, true));
								if (skill.Mastery != ConstValue.MasteryType.Enemy && 0 < skill.SortNo)
								{
										SkillDatas.Add(skill.Id, skill);
								}
						}

						// First layout is descending by NowSort, which starts as Acquisition, the
						// first enum value.
						Sort(false);
						NowLoad.Instance.FadeOut();
				});
		}

		/// <summary>
		/// 並び変え処理
		/// </summary>
		/// <param name="type">種類（引数でもらう）</param>
		public void Sort(int type)
		{
				// Disabled toggles are ignored, so the isOn changes made below while a toggle is
				// disabled return here without re-sorting.
				if (SortButtons[type].enabled)
				{
						var sortType = (SortType)type;
						// Pressing the active sort again flips direction using the toggle's isOn
						// (true meaning ascending); choosing a new sort resets the other toggles
						// and starts descending.
						if (NowSort == sortType)
						{
								Sort(SortButtons[type].isOn);
								SelectableController.IsPress = false;
						}
						else
						{
								NowSort = sortType;
								for (var index = 0; index < SortButtons.Length; index++)
								{
										if (type == index)
										{
												SortButtons[index].ChangeImage.enabled = true;
										}
										else
										{
												SortButtons[index].enabled = false;
												SortButtons[index].isOn = true;
												SortButtons[index].ChangeImage.enabled = false;
												SortButtons[index].enabled = true;
										}
								}
								Sort(false);
						}
				}
		}

		/// <summary>
		/// 並び変え処理
		/// </summary>
		/// <param name="ascendingOrder">昇順フラグ</param>
		private void Sort(bool ascendingOrder)
		{
				// Unknown sort types return before anything is reordered or moved.
				System.Func<StatusIcon, int> sortKey;
				switch (NowSort)
				{
						case SortType.Acquisition:
								sortKey = data => data.Acquisition;
								break;
						case SortType.BattlePower:
								sortKey = data => data.Data.BattlePower;
								break;
						case SortType.STR:
								sortKey = data => data.Data.STR;
								break;
						case SortType.DEX:
								sortKey = data => data.Data.DEX;
								break;
						case SortType.AGI:
								sortKey = data => data.Data.DisplayAGI;
								break;
						case SortType.VIT:
								sortKey = data => data.Data.VIT;
								break;
						case SortType.WIL:
								sortKey = data => data.Data.WIL;
								break;
						case SortType.LUC:
								sortKey = data => data.Data.LUC;
								break;
						default:
								return;
				}
				// Icons with a PartyIndex of 0 or more get int.MaxValue (ascending) or
				// int.MinValue (descending), so they always sort after every bench icon. For
				// example, descending by BattlePower with bench powers 50 and 80 gives 80, 50,
				// then the party icons.
				if (ascendingOrder)
				{
						StatusIcons = StatusIcons.OrderBy(data => 0 <= data.PartyIndex ? int.MaxValue : sortKey(data)).ToList();
				}
				else
				{
						StatusIcons = StatusIcons.OrderByDescending(data => 0 <= data.PartyIndex ? int.MinValue : sortKey(data)).ToList();
				}
				// Because bench icons come first, the bench icon at position index receives
				// BenchIconParent[index]; party icons go back under their own slot.
				for (var index = 0; index < StatusIcons.Count; index++)
				{
						if (StatusIcons[index].PartyIndex < 0)
						{
								this.StatusIcons[index].Sort(this.BenchIconParent[index]);
						}
						else
						{
								this.StatusIcons[index].Sort(this.PartyIconParents[this.StatusIcons[index].PartyIndex].transform);
						}
				}
		}

		/// <summary>
		/// もらった整数値の状態に移行する
		/// </summary>
		/// <param name="nextState">次の状態（引数でもらう）</param>
		public void SetNowState(int nextState)
		{
				var nextNowState = (NowState)nextState;
				// Repeated requests for the current state are ignored here, while the enum
				// overload always clears the selection and reapplies the tints.
				if (this._NowState != nextNowState)
				{
						SetNowState(nextNowState);
				}
		}

		/// <summary>
		/// もらったステータス画面の状態に移行する
		/// </summary>
		/// <param name="nextState">次の状態（引数でもらう）</param>
		public void SetNowState(NowState nextState)
		{
				if (this.SelectIcon != null)
				{
						this.SelectIcon.SelectFrame.enabled = false;
						this.SelectIcon = null;
				}
				this._NowState = nextState;
				// Alpha 0xA0 dims the button of the mode currently shown; modes other than
				// ShowStatus and ChangeParty show both buttons at full alpha.
				var translucent = new Color32(0xff, 0xff, 0xff, 0xA0);
				var full = new Color32(0xff, 0xff, 0xff, 0xff);
				switch (this._NowState)
				{
						case NowState.ShowStatus:
								ChangePartyButton.color = full;
								ShowStatusButton.color = translucent;
								break;
						case NowState.ChangeParty:
								ChangePartyButton.color = translucent;
								ShowStatusButton.color = full;
								break;
						default:
								ChangePartyButton.color = full;
								ShowStatusButton.color = full;
								break;
				}
		}

		/// <summary>
		/// メンバーを変更する処理
		/// </summary>
		public void SelectChangeMember(StatusIcon icon)
		{
				// The first tap selects an icon and the same icon again deselects it. Two bench
				// icons, or two empty placeholders, are ignored; any other pair is swapped.
				if (this.SelectIcon == null)
				{
						this.SelectIcon = icon;
						icon.SelectFrame.enabled = true;
						if (this._NowState == NowState.ChangeFormation)
						{
								FormationController.Instance.Select(FormationController.Instance.NowSelect);
						}
				}
				else if (icon == this.SelectIcon)
				{
						this.SelectIcon = null;
						icon.SelectFrame.enabled = false;
						if (this._NowState == NowState.ChangeFormation)
						{
								FormationController.Instance.Select(FormationController.Instance.NowSelect);
						}
				}
				else if (0 > this.SelectIcon.PartyIndex && 0 > icon.PartyIndex || (icon.Data == null && this.SelectIcon.Data == null))
				{ //ベンチ同士は何もしない
						return;
				}
				else
				{
						this.SelectIcon.SelectFrame.enabled = false;
						// The two icons trade PartyIndex values, and each party slot they now fill
						// records the other icon's Acquisition. Example: bench ally 4 selected,
						// then the tap lands on slot 2 holding ally 7, so ally 4 takes slot 2,
						// PartyIndex[2] becomes 4 and ally 7 gets -1.
						var selectIndex = this.SelectIcon.PartyIndex;
						var iconIndex = icon.PartyIndex;

						this.SelectIcon.PartyIndex = iconIndex;
						icon.PartyIndex = selectIndex;
						if (0 <= selectIndex)
						{
								SaveData.Instance.PartyIndex[selectIndex] = icon.Acquisition;
						}
						if (0 <= iconIndex)
						{
								SaveData.Instance.PartyIndex[iconIndex] = this.SelectIcon.Acquisition;
						}

						this.SelectIcon.DisplayName = this.DisplayNameToggle.isOn;
						icon.DisplayName = this.DisplayNameToggle.isOn;

						// When an empty party placeholder ends up on the bench, it is destroyed
						// instead of being kept as a blank bench icon, and so is the bench place
						// the ally left (the ally is taken out of it first; Sort moves it on).
						if (this.SelectIcon.Data == null && this.SelectIcon.PartyIndex < 0)
						{
								this.PartyIconParents[icon.PartyIndex].SetData(icon.Data);
								this.BenchIconParent.Remove(icon.transform.parent);
								Destroy(icon.transform.parent.gameObject);
								icon.transform.SetParent(this.BenchParent);
								this.StatusIcons.Remove(this.SelectIcon);
								Destroy(this.SelectIcon.gameObject);
						}
						else if (icon.Data == null && icon.PartyIndex < 0)
						{
								this.PartyIconParents[this.SelectIcon.PartyIndex].SetData(this.SelectIcon.Data);
								this.BenchIconParent.Remove(this.SelectIcon.transform.parent);
								Destroy(this.SelectIcon.transform.parent.gameObject);
								this.SelectIcon.transform.SetParent(this.BenchParent);
								this.StatusIcons.Remove(icon);
								Destroy(icon.gameObject);
						}
						else
						{
								// Neither icon is an empty placeholder left on the bench, so only
								// the slots that now hold one of the two icons are refreshed.
								if (0 <= this.SelectIcon.PartyIndex)
								{
										this.PartyIconParents[this.SelectIcon.PartyIndex].SetData(this.SelectIcon.Data);
								}
								if (0 <= icon.PartyIndex)
								{
										this.PartyIconParents[icon.PartyIndex].SetData(icon.Data);
								}
						}
						this.SelectIcon = null;
						if (this._NowState == NowState.ChangeFormation)
						{
								FormationController.Instance.Select(FormationController.Instance.NowSelect);
						}
						// The new party is saved before the list is re-sorted in the current
						// toggle direction and combinations and the power total are recomputed.
						SaveData.Instance.Save();
						Sort(SortButtons[(int)NowSort].isOn);
						Combinations.Show(AppData.Instance.CombinationDatas.Where(pair => pair.Value.IsInvocation(SaveData.Instance.PartyMember)).Select(pair => pair.Value).ToList());
						ShowBattlePower();
						GotoMap.interactable = true;

						// Saved commands are cleared whenever the party line-up changes here.
						SaveData.Instance.SavedCommands.Clear();
				}
		}

		/// <summary>
		/// 戦闘力表示用の処理
		/// </summary>
		public void ShowBattlePower()
		{
				var battlePower = 0;
				// Empty slots are null in PartyMember and add nothing to the total.
				foreach (var member in SaveData.Instance.PartyMember)
				{
						if (member != null)
						{
								battlePower += member.BattlePower;
						}
				}
				SumBattlePower.text = battlePower.ToString();
		}

		public bool DustShootMode
		{
				set
				{
						// Only a false value acts: it enters DustShoot and shows the help message;
						// setting true does nothing here.
						if (!value)
						{
								SetNowState(NowState.DustShoot);
								WindowManager.Instance.CreateWindow(WindowEnum.Message).GetComponent<MessageWindow>().Message = "キャラを廃棄処分すると\nキャラの戦力に応じて鮮度が回復します\n※複数選択可\n※長押しで詳細";
						}
				}
		}

		/// <summary>
		/// 鮮度廃棄を実行
		/// </summary>
		public void DustShoot()
		{
				// With nothing marked, the cancel button is clicked instead. Discarding every
				// owned ally is refused.
				if (this.DustIndex.Count == 0)
				{
						this.DustShootCancel.Click();
				}
				else if (this.DustIndex.Count == SaveData.Instance.HaveAllys.Count)
				{
						WindowManager.Instance.CreateWindow(WindowEnum.Message).GetComponent<MessageWindow>().Message = "すべてのキャラを廃棄することはできません";
				}
				else
				{
						// Each discarded ally restores max(1, floor(BattlePower / 100)). For
						// example, powers 250 and 40 give 2 + 1 = 3. The preview caps the result
						// at OverMaxStamina.
						var heal = this.DustIndex.Select(e => Mathf.Max(1, Mathf.FloorToInt(SaveData.Instance.HaveAllys[e].BattlePower / 100.0f))).Sum();
						var question = WindowManager.Instance.CreateWindow(WindowEnum.Question).GetComponent<QuestionWindow>();
						question.Message = $"{this.DustIndex.Count}人のキャラを廃棄処分します\n(鮮度が{SaveData.Instance.Stamina}→{Mathf.Min(SaveData.Instance.Stamina + heal, StaminaController.OverMaxStamina)}に回復します)\nよろしいですか？";
						question.OnPress = isYes =>
						{
								if (isYes)
								{
										// Indices are handled from highest to lowest, so removing
										// one ally never shifts the lower indices still waiting in
										// DustIndex.
										this.DustIndex.Sort((a, b) => b.CompareTo(a));
										foreach (var index in this.DustIndex)
										{
												// Equipment worn by the discarded ally gets owner
												// -1; the loops below then lower by one every owner
												// index above the removed ally so they still match
												// HaveAllys after RemoveAt.
												if (0 <= SaveData.Instance.HaveAllys[index].WeaponIndex)
												{
														var v = SaveData.Instance.HaveWeapon[SaveData.Instance.HaveAllys[index].WeaponIndex];
														v.y = -1;
														SaveData.Instance.HaveWeapon[SaveData.Instance.HaveAllys[index].WeaponIndex] = v;
												}
												if (0 <= SaveData.Instance.HaveAllys[index].ArmorIndex)
												{
														var v = SaveData.Instance.HaveArmor[SaveData.Instance.HaveAllys[index].ArmorIndex];
														v.y = -1;
														SaveData.Instance.HaveArmor[SaveData.Instance.HaveAllys[index].ArmorIndex] = v;
												}
												foreach (var accessory in SaveData.Instance.HaveAllys[index].AccessoryIndex)
												{
														if (0 <= accessory)
														{
																var v = SaveData.Instance.HaveAccessory[accessory];
																v.y = -1;
																SaveData.Instance.HaveAccessory[accessory] = v;
														}
												}
												for (var j = 0; j < SaveData.Instance.HaveWeapon.Count; j++)
												{
														if (index < SaveData.Instance.HaveWeapon[j].y)
														{
																var v = SaveData.Instance.HaveWeapon[j];
																v.y--;
																SaveData.Instance.HaveWeapon[j] = v;
														}
												}
												for (var j = 0; j < SaveData.Instance.HaveArmor.Count; j++)
												{
														if (index < SaveData.Instance.HaveArmor[j].y)
														{
																var v = SaveData.Instance.HaveArmor[j];
																v.y--;
																SaveData.Instance.HaveArmor[j] = v;
														}
												}
												for (var j = 0; j < SaveData.Instance.HaveAccessory.Count; j++)
												{
														if (index < SaveData.Instance.HaveAccessory[j].y)
														{
																var v = SaveData.Instance.HaveAccessory[j];
																v.y--;
																SaveData.Instance.HaveAccessory[j] = v;
														}
												}
												// Icons above the removed index get their
												// Acquisition lowered by one. The icon of the
												// removed ally clears its party slot if it has one;
												// party indices above it are lowered too.
												for (var i = this.StatusIcons.Count - 1; 0 <= i; i--)
												{
														if (index <= this.StatusIcons[i].Acquisition)
														{
																if (index == this.StatusIcons[i].Acquisition)
																{
																		var isInParty = false;
																		for (var j = 0; j < SaveData.Instance.PartyIndex.Length; j++)
																		{
																				if (index < SaveData.Instance.PartyIndex[j])
																				{
																						SaveData.Instance.PartyIndex[j]--;
																				}
																				else if (SaveData.Instance.PartyIndex[j] == index)
																				{
																						this.PartyIconParents[j].SetData(null);
																						this.PartyIconParents[j]._StatusIcon.DataReset();
																						SaveData.Instance.PartyIndex[j] = -1;
																						isInParty = true;

																						SaveData.Instance.SavedCommands.Clear();
																				}
																		}
																		// Party icons live in the fixed PartyIconParents and
																		// are only reset; bench icons own their parent
																		// object, so only those are destroyed and dropped
																		// from BenchIconParent and StatusIcons.
																		if (!isInParty)
																		{
																				this.BenchIconParent.Remove(this.StatusIcons[i].transform.parent);
																				Destroy(this.StatusIcons[i].transform.parent.gameObject);
																		}
																		if (!isInParty) this.StatusIcons.RemoveAt(i);
																}
																else
																{
																		this.StatusIcons[i].Acquisition--;
																}
														}
												}

												// The ally is removed only after every index
												// pointing past it has been lowered.
												SaveData.Instance.HaveAllys.RemoveAt(index);
										}
										var message = WindowManager.Instance.CreateWindow(WindowEnum.Message).GetComponent<MessageWindow>();
										// The healed amount is capped at OverMaxStamina before the
										// byte cast, and the message shows the value HealStamina
										// returns.
										message.Message = $"キャラを廃棄して鮮度が{StaminaController.Instance.HealStamina((byte)Mathf.Min(StaminaController.OverMaxStamina, heal))}回復しました";
										this.DustIndex.Clear();
										Sort(this.SortButtons[(int)NowSort].isOn);
										DisplayAllyCount();
										ShowBattlePower();
										// The map button is recomputed because the discard may
										// have emptied the party; with no member left the screen
										// falls back to ChangeParty.
										this.GotoMap.interactable = false;
										foreach (var index in SaveData.Instance.PartyIndex)
										{
												if (0 <= index)
												{
														this.GotoMap.interactable = true;
														break;
												}
										}
										this.SetNowState(this.GotoMap.interactable ? NowState.ShowStatus : NowState.ChangeParty);
										this.DustTogge.isOn = true;
										this.Combinations.Show(AppData.Instance.CombinationDatas.Where(pair => pair.Value.IsInvocation(SaveData.Instance.PartyMember)).Select(pair => pair.Value).ToList());
										// When the detail view is open, closing this message fades
										// it back.
										if (DisplayStatus.Instance.gameObject.activeSelf)
										{
												message.DestroyEvent = () => DisplayStatus.Instance.FadeBack();
										}
								}
								else if (this._NowState != NowState.DustShoot)
								{
										this.DustIndex.Clear();
								}
						};
				}
		}

		/// <summary>
		/// これの詳細を表示している場合の鮮度廃棄実行
		/// </summary>
		public void SingleDustShoot()
		{
				// Discards only the ally open in the detail view, replacing any earlier marks,
				// through the same confirmation path.
				this.DustIndex.Clear();
				this.DustIndex.Add(DisplayStatus.Instance.Icon.Acquisition);
				this.DustShoot();
		}

		public void DustCancel()
		{
				// Each marked index is matched to its icon by Acquisition to hide its frame before
				// the marks are cleared.
				foreach (var index in this.DustIndex)
				{
						foreach (var icon in StatusIcons)
						{
								if (icon.Acquisition == index)
								{
										icon.SelectFrame.enabled = false;
										break;
								}
						}
				}
				this.DustIndex.Clear();
				SetNowState(GotoMap.interactable ? NowState.ShowStatus : NowState.ChangeParty);
		}

		public bool DisplayAllyName
		{
				set
				{
						foreach (var icon in this.StatusIcons)
						{
								icon.DisplayName = value;
						}
				}
		}

		public void DisplayAllyCount()
		{
				// Shows owned count over the maximum, such as "12 / 30".
				AllyCount.text = $"{SaveData.Instance.HaveAllys.Count} / {SaveData.Instance.HaveAllyMax}";
		}

		/// <summary>
		/// もらった値を現在詳細を見ているキャラに、添数を現在表示しているリストに足す
		/// </summary>
		public void ChangeDisplayIndex(int add)
		{
				ChangeDisplayIndex(add, DisplayStatus.Instance.Icon.PartyIndex);
		}

		public void ChangeDisplayIndex(int add, int nowIndex)
		{
				// For bench allies, the parent's sibling position inside BenchParent is used as an
				// index into StatusIcons, whose first entries are the bench icons after Sort. It
				// wraps at both ends, so with 5 bench slots, position 0 and add -1 give 4.
				if (DisplayStatus.Instance.Icon.PartyIndex < 0)
				{
						var next = DisplayStatus.Instance.Icon.transform.parent.GetSiblingIndex() + add;
						while (next < 0)
						{
								next += BenchParent.childCount;
						}
						while (BenchParent.childCount <= next)
						{
								next -= BenchParent.childCount;
						}
						this.StatusIcons[next].OnClick();
				}
				else
				{
						// For party allies, the step wraps over PartyMax slots, and an empty slot
						// is skipped by recursing from that slot with the same step.
						var next = nowIndex + add;
						while (next < 0)
						{
								next += ConstValue.PartyMax;
						}
						while (ConstValue.PartyMax <= next)
						{
								next -= ConstValue.PartyMax;
						}
						if (SaveData.Instance.PartyIndex[next] < 0)
						{
								ChangeDisplayIndex(add, next);
						}
						else
						{
								this.PartyIconParents[next]._StatusIcon.OnClick();
						}
				}
		}
}
