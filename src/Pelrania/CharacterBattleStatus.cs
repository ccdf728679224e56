/*
 * Holds one character's battle state: essence, weaknesses and resistances, alive state, and the
 * status effects currently applied. Statuses live in StatusInfos keyed by effect. A plain effect
 * holds a List<StatusInfo>; an effect that is per element, per stat or per essence holds a
 * Dictionary from SkillElement, Parameter or Essence to a List<StatusInfo>. AddStatus builds that
 * shape, the query methods read it back (non-generic overloads for plain lists, generic overloads
 * whose T matches the map's key type), TickStatusAll ages and expires entries, and the Clear
 * methods remove entries after calling Term on them. GetProgressData and ParseProgressData save
 * and restore essence, statuses and alive state.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Pelrania {
	public class CharacterBattleStatus {

		public int PartyIndex {
			get; set;
		}

		public Essence Essence {
			get; set;
		}

		public bool EssenceResonance {
			get; set;
		}

		public Dictionary<SkillElement, int> Weaknesses {
			get; private set;
		}

		public Dictionary<SkillElement, int> Resistances {
			get; private set;
		}

		/// <summary>
		/// Values are either List&lt;StatusInfo&gt; or Dictionary&lt;subtype,
		/// List&lt;StatusInfo&gt;&gt;, chosen by the key's IsPerElement, IsPerStat and IsPerEssence
		/// checks in that order, so every reader must cast with the same rule. An effect key is
		/// present only while it holds at least one entry, because the tick and clear paths drop
		/// emptied keys.
		/// </summary>
		public Dictionary<StatusEffect, ICollection> StatusInfos {
			get; private set;
		}

		public BattleAliveState AliveState {
			get; set;
		}

		/// <summary>
		/// Set back to 0 by Init and ChangeAliveState and raised only by TickAliveStateTurn, so it
		/// counts turns spent in the current AliveState.
		/// </summary>
		public int AliveStateTurnCount {
			get; set;
		}

		public bool IsInAllyParty {
			get; set;
		}

		public CharacterBattleStatus(
			IDictionary<SkillElement, int> resistances,
			Essence essence = Essence.None,
			bool essenceResonance = false,
			IDictionary<SkillElement, int> weaknesses = null
		) {
			// Init resets essence and alive state before the collections exist; it touches none of
			// them, so this order is safe.
			this.Init(essence, essenceResonance);

			this.StatusInfos = new Dictionary<StatusEffect, ICollection>();

			if (weaknesses != null) {
				// Copies the caller's entries into a new dictionary, so later changes to the
				// argument do not reach this character.
				this.Weaknesses = new Dictionary<SkillElement, int>(weaknesses);
			}
			else {
				this.Weaknesses = new Dictionary<SkillElement, int>();
			}

			// Unlike weaknesses, resistances has no null fallback; the Dictionary copy constructor
			// throws ArgumentNullException on null.
			this.Resistances = new Dictionary<SkillElement, int>(resistances);
		}

		/// <summary>
		/// リインすぅ～♪
		/// </summary>
		public void Reinitialize(
			IDictionary<SkillElement, int> resistances,
			Essence essence = Essence.None,
			bool essenceResonance = false,
			IDictionary<SkillElement, int> weaknesses = null
		) {
			// Reinitialize reuses the existing Weaknesses and Resistances instances instead of
			// replacing them, so references held elsewhere stay valid and see the new contents.
			// ClearStatuses calls Term on every current status.
			this.Init(essence, essenceResonance);

			// Clear statuses
			this.ClearStatuses();

			// Weak
			this.Weaknesses.Clear();
			// A null weaknesses argument leaves the character with no weaknesses at all.
			if (weaknesses != null) {
				foreach (var entry in weaknesses) {
					this.Weaknesses.Add(entry.Key, entry.Value);
				}
			}

			// Resist
			this.Resistances.Clear();
			foreach (var entry in resistances) {
				this.Resistances.Add(entry.Key, entry.Value);
			}
		}

		/// <summary>
		/// Besides essence, it always returns the character to Alive with a turn count of 0.
		/// </summary>
		private void Init(Essence essence = Essence.None, bool essenceResonance = false) {
			this.Essence = essence;
			this.EssenceResonance = essenceResonance;
			this.AliveState = BattleAliveState.Alive;
			this.AliveStateTurnCount = 0;
		}

		/// <summary>
		/// Add a status parameter to this character.
		/// </summary>
		public void AddStatus(StatusInfo info) {
			// Every added info, including ones re-added by ClearStatusesExcludePermanent and
			// ParseProgressData, goes through Init here first. New entries are appended to the end
			// of their list, so index 0 is the oldest entry still present; ClearStatus without
			// clearAll relies on that to remove the oldest first.
			info.Init();

			// Add to list
			if (this.StatusInfos.ContainsKey(info.Effect)) {

				// Per element
				if (info.Effect.IsPerElement()) {
					// param에Element가 포함되어 있지 않으면 아무것도 하지 않는다.
					if (info.Params.ContainsKey(SkillParameter.Element)) {
						// The existing value was created by the branch below with the same
						// per-type rule, so it is a dictionary keyed by SkillElement.
						var map = this.StatusInfos[info.Effect] as IDictionary<SkillElement, List<StatusInfo>>;
						// The parameter is turned to text and parsed as an enum name (or number),
						// so it may be stored either as a SkillElement or as its name; Enum.Parse
						// throws on text that matches no member.
						var element = (SkillElement) System.Enum.Parse(typeof(SkillElement), info.Params[SkillParameter.Element].ToString());
						// 이펙트가 속해있는 Map에 이미 해당 엘리먼트가 포함되어 있는 경우
						if (map.ContainsKey(element)){
							var list = map[element];
							list.Add(info);
						}
						else {
							map.Add(element, new List<StatusInfo>{info});
						}
					}
					else {
						// When the subtype parameter is missing, the info is dropped with only a
						// warning; nothing is stored.
						solritor.Debug.Warning("CharacterBattleStatus: Element parameter not found");
					}

				} // Per stat
				else if (info.Effect.IsPerStat()) {
					// param에Stat이 포함되어 있지 않으면 아무것도 하지 않는다.
					if (info.Params.ContainsKey(SkillParameter.Stat)) {
						var map = this.StatusInfos[info.Effect] as IDictionary<Parameter, List<StatusInfo>>;
						var stat = (Parameter) System.Enum.Parse(typeof(Parameter), info.Params[SkillParameter.Stat].ToString());
						// 이펙트가 속해있는 Map에 이미 해당 스탯이 포함되어 있는 경우
						if (map.ContainsKey(stat)){
							var list = map[stat];
							list.Add(info);
						}
						else {
							map.Add(stat, new List<StatusInfo>{info});
						}
					}
					else {
						solritor.Debug.Warning("CharacterBattleStatus: Stat parameter not found");
					}
				} // Per essence
				else if(info.Effect.IsPerEssence()) {
					// param에Essence가 포함되어 있지 않으면 아무것도 하지 않는다.
					if (info.Params.ContainsKey(SkillParameter.Essence)) {
						var map = this.StatusInfos[info.Effect] as IDictionary<Essence, List<StatusInfo>>;
						var essence = (Essence) System.Enum.Parse(typeof(Essence), info.Params[SkillParameter.Essence].ToString());
						// 이펙트가 속해있는 Map에 이미 해당 속성이 포함되어 있는 경우
						if (map.ContainsKey(essence)){
							var list = map[essence];
							list.Add(info);
						}
						else {
							map.Add(essence, new List<StatusInfo>{info});
						}
					}
					else {
						solritor.Debug.Warning("CharacterBattleStatus: Essence parameter not found");
					}
				} // normal
				else{
					// Plain effects simply stack: a second status of the same effect becomes a
					// second list entry, not a merged value.
					var list = this.StatusInfos[info.Effect] as IList<StatusInfo>;
					list.Add(info);
				}
			}
			else {
				// Stays null when a per-type effect lacks its subtype parameter, and the check at
				// the end then skips adding the key, so an effect key never maps to null.
				ICollection statusList = null;
				// The same one-item list seeds both the plain case and the first subtype bucket of
				// a map.
				var list = new List<StatusInfo>{info};
				// Per element
				if (info.Effect.IsPerElement()) {
					// param에Element가 포함되어 있지 않으면 아무것도 하지 않는다.
					if (info.Params.ContainsKey(SkillParameter.Element)) {
						var map = new Dictionary<SkillElement, List<StatusInfo>>();
						var element = (SkillElement) System.Enum.Parse(typeof(SkillElement), info.Params[SkillParameter.Element].ToString());
						map.Add(element, list);
						statusList = map as ICollection;
					}
					else {
						solritor.Debug.Warning("CharacterBattleStatus: Element parameter not found");
					}

				} // Per stat
				else if (info.Effect.IsPerStat()) {
					// param에Stat이 포함되어 있지 않으면 아무것도 하지 않는다.
					if (info.Params.ContainsKey(SkillParameter.Stat)) {
						var map = new Dictionary<Parameter, List<StatusInfo>>();
						var stat = (Parameter) System.Enum.Parse(typeof(Parameter), info.Params[SkillParameter.Stat].ToString());
						map.Add(stat, list);
						statusList = map as ICollection;
					}
					else {
						solritor.Debug.Warning("CharacterBattleStatus: Stat parameter not found");
					}

				} // Per essence
				else if(info.Effect.IsPerEssence()) {
					// param에Essence가 포함되어 있지 않으면 아무것도 하지 않는다.
					if (info.Params.ContainsKey(SkillParameter.Essence)) {
						var map = new Dictionary<Essence, List<StatusInfo>>();
						var essence = (Essence) System.Enum.Parse(typeof(Essence), info.Params[SkillParameter.Essence].ToString());
						map.Add(essence, list);
						statusList = map as ICollection;
					}
					else {
						solritor.Debug.Warning("CharacterBattleStatus: Essence parameter not found");
					}

				} // normal
				else {
					statusList = list;
				}

				// Only reached with a non-null collection when the info was valid for its effect
				// type.
				if (statusList != null) {
					this.StatusInfos.Add(info.Effect, statusList);
				}
			}
		}

		public bool HasStatus(StatusEffect effect) {
			return this.StatusInfos.ContainsKey(effect);
		}

		/// <summary>
		/// T must be the key type of that effect's map (SkillElement, Parameter or Essence); the as
		/// cast gives null for a plain list or a mismatched T.
		/// </summary>
		public bool HasStatus<T>(StatusEffect effect, T subType) {
			if (this.StatusInfos.ContainsKey(effect)) {
				var map = this.StatusInfos[effect] as IDictionary<T, List<StatusInfo>>;
				return map.ContainsKey(subType);
			}
			else {
				return false;
			}
		}

		/// <summary>
		/// True when at least one stacked entry is not permanent; a plain effect whose entries are
		/// all permanent yields false. Meant for plain-list effects; use the generic overload for
		/// per-type effects.
		/// </summary>
		public bool HasTemporaryStatus(StatusEffect effect) {
			if (this.StatusInfos.ContainsKey(effect)) {
				var list = this.StatusInfos[effect] as IList<StatusInfo>;

				foreach (var info in list) {
					if (! info.IsPermanent()) {
						return true;
					}
				}
				return false;
			}
			else {
				return false;
			}
		}

		public bool HasTemporaryStatus<T>(StatusEffect effect, T subType) {
			if (this.StatusInfos.ContainsKey(effect)) {
				var map = this.StatusInfos[effect] as IDictionary<T, List<StatusInfo>>;
				if (map.ContainsKey(subType)) {
					var list = map[subType];
					foreach (var info in list) {
						if (! info.IsPermanent()) {
							return true;
						}
					}
				}
				return false;
			}
			else {
				return false;
			}
		}

		/// <summary>
		/// Counts stacked entries of a plain effect, e.g. two separate applications give 2; absent
		/// effects give 0.
		/// </summary>
		public int GetStatusNum(StatusEffect effect) {
			if (this.StatusInfos.ContainsKey(effect)) {
				var list = this.StatusInfos[effect] as IList<StatusInfo>;
				return list.Count();
			}
			else {
				return 0;
			}
		}

		/// <summary>
		/// Counts entries in one subtype bucket; a missing effect or subtype gives 0.
		/// </summary>
		public int GetStatusNum<T>(StatusEffect effect, T subType) {
			if (this.StatusInfos.ContainsKey(effect)) {
				var map = this.StatusInfos[effect] as IDictionary<T, List<StatusInfo>>;
				if (map.ContainsKey(subType)) {
					var list = map[subType];
					return list.Count();
				}
				else {
					return 0;
				}
			}
			else {
				return 0;
			}
		}

		/// <summary>
		/// Walks the list counting positions and returns the DurationTurnNum of the entry at index;
		/// an index outside the list (negative or too large) yields 0 rather than throwing.
		/// </summary>
		public int GetDurationTurnNum(StatusEffect effect, int index) {
			if (this.StatusInfos.ContainsKey(effect)) {
				var i = 0;
				var list = this.StatusInfos[effect] as IList<StatusInfo>;
				foreach (var item in list) {
					if (i == index) {
						return item.DurationTurnNum;
					}
					i++;
				}
				return 0;
			}
			else {
				return 0;
			}
		}

		public int GetRestTurnNum(StatusEffect effect, int index) {
			if (this.StatusInfos.ContainsKey(effect)) {
				var i = 0;
				var list = this.StatusInfos[effect] as IList<StatusInfo>;
				foreach (var item in list) {
					if (i == index) {
						return item.RestTurnNum;
					}
					i++;
				}
				return 0;
			}
			else {
				return 0;
			}
		}

		/// <summary>
		/// Turns already elapsed for one entry, e.g. duration 5 and rest 2 give 3. An index with no
		/// entry gives 0 - 0 = 0.
		/// </summary>
		public int GetPassedTurnNum(StatusEffect effect, int index) {
			return this.GetDurationTurnNum(effect, index) - this.GetRestTurnNum(effect, index);
		}

		// 속성 구분
		public int GetDurationTurnNum<T>(StatusEffect effect, int index, T subType) {
			if (this.StatusInfos.ContainsKey(effect)) {
				var map = this.StatusInfos[effect] as IDictionary<T, List<StatusInfo>>;

				if (map.ContainsKey(subType)) {
					var i = 0;
					var list = map[subType];
					foreach (var item in list) {
						if (i == index) {
							return item.DurationTurnNum;
						}
						i++;
					}
				}
				return 0;
			}
			else {
				return 0;
			}
		}

		public int GetRestTurnNum<T>(StatusEffect effect, int index, T subType) {
			if (this.StatusInfos.ContainsKey(effect)) {
				var map = this.StatusInfos[effect] as IDictionary<T, List<StatusInfo>>;
				if (map.ContainsKey(subType)) {
					var i = 0;
					var list = map[subType];
					foreach (var item in list) {
						if (i == index) {
							return item.RestTurnNum;
						}
						i++;
					}
				}
				return 0;
			}
			else {
				return 0;
			}
		}

		public int GetPassedTurnNum<T>(StatusEffect effect, int index, T subType) {
			return this.GetDurationTurnNum<T>(effect, index, subType) - this.GetRestTurnNum<T>(effect, index, subType);
		}

		/// <summary>
		/// Reads the EffectSuccessRate parameter of the entry at index as an integer; 0 when the
		/// entry, the parameter or the effect is absent. Convert.ToInt32 throws if the text is not
		/// a number.
		/// </summary>
		public int GetEffectSuccessRate(StatusEffect effect, int index) {
			if (this.StatusInfos.ContainsKey(effect)) {
				var i = 0;
				var list = this.StatusInfos[effect] as IList<StatusInfo>;
				foreach (var item in list) {
					if (i == index) {
						if (item.Params.ContainsKey(SkillParameter.EffectSuccessRate)) {
							return System.Convert.ToInt32(item.Params[SkillParameter.EffectSuccessRate].ToString());
						}
						else {
							return 0;
						}
					}
					i++;
				}
				return 0;
			}
			else {
				return 0;
			}
		}

		public int GetEffectSuccessRate<T>(StatusEffect effect, int index, T subType) {
			if (this.StatusInfos.ContainsKey(effect)) {
				var map = this.StatusInfos[effect] as IDictionary<T, List<StatusInfo>>;
				if (map.ContainsKey(subType)) {
					var i = 0;
					var list = map[subType];
					foreach (var item in list) {
						if (i == index) {
							if (item.Params.ContainsKey(SkillParameter.EffectSuccessRate)) {
								return System.Convert.ToInt32(item.Params[SkillParameter.EffectSuccessRate].ToString());
							}
							else {
								return 0;
							}
						}
						i++;
					}
				}
				return 0;
			}
			else {
				return 0;
			}
		}

		/// <summary>
		/// Sums the Percent parameter across all stacked entries, skipping those without one, e.g.
		/// entries with 10 and 15 give 25.
		/// </summary>
		public int GetCombinedPercent(StatusEffect effect) {
			if (this.StatusInfos.ContainsKey(effect)) {
				var combinedPercent = 0;
				var list = this.StatusInfos[effect] as IList<StatusInfo>;
				foreach (var item in list) {
					if (item.Params.ContainsKey(SkillParameter.Percent)) {
						combinedPercent += int.Parse(item.Params[SkillParameter.Percent].ToString());
					}
				}
				return combinedPercent;
			}
			else {
				return 0;
			}
		}

		public int GetCombinedPercent<T>(StatusEffect effect, T subType) {
			if (this.StatusInfos.ContainsKey(effect)) {
				var map = this.StatusInfos[effect] as IDictionary<T, List<StatusInfo>>;
				if (map.ContainsKey(subType)) {
					var combinedPercent = 0;
					var list = map[subType];
					foreach (var item in list) {
						if (item.Params.ContainsKey(SkillParameter.Percent)) {
							combinedPercent += int.Parse(item.Params[SkillParameter.Percent].ToString());
						}
					}
					return combinedPercent;
				}
				return 0;
			}
			else {
				return 0;
			}
		}

		/// <summary>
		/// Sums Value across stacked entries; an entry that also has Percent decays its value once
		/// per elapsed turn before being added.
		/// </summary>
		public int GetCombinedValue(StatusEffect effect) {
			if (this.StatusInfos.ContainsKey(effect)) {
				var combinedValue = 0;
				var list = this.StatusInfos[effect] as IList<StatusInfo>;
				foreach (var item in list) {
					if (item.Params.ContainsKey(SkillParameter.Value)) {
						var nowValue = (float) int.Parse(item.Params[SkillParameter.Value].ToString());
						// 퍼센트 속성이 있으면 퍼센트 적용
						if (item.Params.ContainsKey(SkillParameter.Percent)) {
							var percent = (float) int.Parse(item.Params[SkillParameter.Percent].ToString());
							// Elapsed turns are duration minus rest, the same figure
							// GetPassedTurnNum returns.
							var nowTurn = item.DurationTurnNum - item.RestTurnNum;
							// Each elapsed turn multiplies by Percent/100: Value 100, Percent 50,
							// duration 3, rest 1 gives 2 turns, so 100 becomes 50 and then 25. No
							// elapsed turns leaves the value unchanged.
							for (var i = 0; i < nowTurn; i++) {
								nowValue = nowValue * percent / 100;
							}
						}
						// Truncation happens per entry after the decay, so fractions are dropped
						// before entries are summed.
						combinedValue += (int) nowValue;
					}
				}
				return combinedValue;
			}
			else {
				return 0;
			}
		}

		public int GetCombinedValue<T>(StatusEffect effect, T subType) {
			if (this.StatusInfos.ContainsKey(effect)) {
				var map = this.StatusInfos[effect] as IDictionary<T, List<StatusInfo>>;
				if (map.ContainsKey(subType)) {
					var combinedValue = 0;
					var list = map[subType];
					foreach (var item in list) {
						if (item.Params.ContainsKey(SkillParameter.Value)) {
							var nowValue = (float) int.Parse(item.Params[SkillParameter.Value].ToString());
							// 퍼센트 속성이 있으면 퍼센트 적용
							if (item.Params.ContainsKey(SkillParameter.Percent)) {
								var percent = (float) int.Parse(item.Params[SkillParameter.Percent].ToString());
								var nowTurn = item.DurationTurnNum - item.RestTurnNum;
								for (var i = 0; i < nowTurn; i++) {
									nowValue = nowValue * percent / 100;
								}
							}
							combinedValue += (int) nowValue;
						}
					}
					return combinedValue;
				}
				return 0;
			}
			else {
				return 0;
			}
		}

		/// <summary>
		/// Sums the Power parameter across stacked entries, ignoring entries without one; parsing
		/// throws on non-numeric text.
		/// </summary>
		public int GetCombinedPower(StatusEffect effect) {
			if (this.StatusInfos.ContainsKey(effect)) {
				var combinedPower = 0;
				var list = this.StatusInfos[effect] as IList<StatusInfo>;
				foreach (var item in list) {
					if (item.Params.ContainsKey(SkillParameter.Power)) {
						combinedPower += int.Parse(item.Params[SkillParameter.Power].ToString());
					}
				}
				return combinedPower;
			}
			else {
				return 0;
			}
		}

		public int GetCombinedPower<T>(StatusEffect effect, T subType) {
			if (this.StatusInfos.ContainsKey(effect)) {
				var map = this.StatusInfos[effect] as IDictionary<T, List<StatusInfo>>;
				if (map.ContainsKey(subType)) {
					var combinedPower = 0;
					var list = map[subType];
					foreach (var item in list) {
						if (item.Params.ContainsKey(SkillParameter.Power)) {
							combinedPower += int.Parse(item.Params[SkillParameter.Power].ToString());
						}
					}
					return combinedPower;
				}
				return 0;
			}
			else {
				return 0;
			}
		}

		/// <summary>
		/// Count down all character's status effects.
		/// </summary>
		public void TickStatusAll(int turnNum) {
			// Emptied effect keys are collected and removed after the loop, because the dictionary
			// being enumerated cannot be modified inside it; the inner maps and lists can be.
			var removeEffectList = new List<StatusEffect>();
			// StatusInfo 돌면서 차감 및 아이템 제거
			foreach (var pair in this.StatusInfos) {
				var effect = pair.Key;
				// Per element
				if (effect.IsPerElement()) {
					var map = this.StatusInfos[effect] as IDictionary<SkillElement, List<StatusInfo>>;
					TickStatusMap(map, turnNum);

					if (map.Count == 0) {
						removeEffectList.Add(effect);
					}
				} // Per stat
				else if (effect.IsPerStat()) {
					var map = this.StatusInfos[effect] as IDictionary<Parameter, List<StatusInfo>>;
					TickStatusMap(map, turnNum);

					if (map.Count == 0) {
						removeEffectList.Add(effect);
					}
				} // Per essence
				else if(effect.IsPerEssence()) {
					var map = this.StatusInfos[effect] as IDictionary<Essence, List<StatusInfo>>;
					TickStatusMap(map, turnNum);

					if (map.Count == 0) {
						removeEffectList.Add(effect);
					}
				} // normal
				else {
					// Ticks a plain list inline with the same rules TickStatusMap applies to each
					// subtype bucket.
					var list = this.StatusInfos[effect] as List<StatusInfo>;
					// remove all
					list.ForEach(item => {
						// 영구 지속이 아닌 경우에만..
						if (! item.IsPermanent()){
							// Clamped at 0, so a large tick cannot drive the count negative: rest
							// 2 ticked by 3 gives 0, Term runs and the entry is removed below.
							// Permanent entries are not counted down.
							item.RestTurnNum = System.Math.Max(item.RestTurnNum - turnNum, 0);
							// 지속시간 초과 시 effect 만료처리
							if (item.RestTurnNum <= 0) {
								item.Term();
							}
						}
					});
					// Removal checks only RestTurnNum, after the pass above has already called
					// Term on each expiring entry.
					list.RemoveAll(item => item.RestTurnNum <= 0);

					if (list.Count == 0) {
						removeEffectList.Add(effect);
					}
				}
			}

			// An effect whose last entry expired disappears, which keeps HasStatus false for it
			// afterwards.
			foreach (var effect in removeEffectList) {
				this.StatusInfos.Remove(effect);
			}
		}

		/// <summary>
		/// Param이 Map일 경우 턴 차감, 제거
		/// </summary>
		private void TickStatusMap<T>(IDictionary<T, List<StatusInfo>> map, int turnNum) {
			// Expires entries in every subtype bucket and drops buckets that become empty; the
			// caller then drops the whole effect if the map ends up empty.
			var removeKeyList = new List<T>();

			// StatusInfo 돌면서 차감 및 아이템 제거
			foreach (var pair in map) {
				foreach (var item in pair.Value) {
					if (! item.IsPermanent()){
						item.RestTurnNum = System.Math.Max(item.RestTurnNum - turnNum, 0);
						// 지속시간 초과 시 effect 만료처리
						if (item.RestTurnNum <= 0) {
							item.Term();
						}
					}
				}
				// Iterates backwards so removing an item does not shift the entries still to be
				// checked.
				for (var i = pair.Value.Count - 1; i >= 0; i--) {
					if (pair.Value[i].RestTurnNum <= 0) {
						pair.Value.Remove(pair.Value[i]);
					}
				}

				if (pair.Value.Count == 0) {
					removeKeyList.Add(pair.Key);
				}
			}

			// Buckets are removed after enumeration because the map cannot change while being
			// iterated.
			foreach (var key in removeKeyList) {
				map.Remove(key);
			}
		}

		/// <summary>
		/// Checks only which effects are present, not how many entries each has; passing false asks
		/// whether any effect whose IsGood is false is present.
		/// </summary>
		public bool IsStatusTypeExist(bool good) {
			foreach (var effect in this.StatusInfos.Keys) {
				if (effect.IsGood() == good) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Clear a status effect.
		/// </summary>
		public void ClearStatus(StatusEffect effect, bool clearAll = false) {
			// With clearAll false, one entry is removed from each subtype bucket (or from the
			// plain list); with clearAll true, every entry goes. Either way the effect key is
			// removed once nothing remains, and an absent effect is ignored.
			var removeKeyList = new List<StatusEffect>();

			if (this.StatusInfos.Keys.Contains(effect)) {
				// Per element
				if (effect.IsPerElement()) {
					var map = this.StatusInfos[effect] as IDictionary<SkillElement, List<StatusInfo>>;
					ClearStatusMap(map, clearAll);

					if (map.Count == 0) {
						removeKeyList.Add(effect);
					}
				} // Per stat
				else if (effect.IsPerStat()) {
					var map = this.StatusInfos[effect] as IDictionary<Parameter, List<StatusInfo>>;
					ClearStatusMap(map, clearAll);

					if (map.Count == 0) {
						removeKeyList.Add(effect);
					}
				} // Per essence
				else if(effect.IsPerEssence()) {
					var map = this.StatusInfos[effect] as IDictionary<Essence, List<StatusInfo>>;
					ClearStatusMap(map, clearAll);

					if (map.Count == 0) {
						removeKeyList.Add(effect);
					}
				} // normal
				else {
					var list = this.StatusInfos[effect] as List<StatusInfo>;
					ClearStatusList(list, clearAll);

					if (list.Count == 0) {
						removeKeyList.Add(effect);
					}
				}
			}

			foreach (var key in removeKeyList) {
				this.StatusInfos.Remove(key);
			}
		}

		// 리스트의 첫번째 요소만 삭제
		private void ClearStatusMap<T>(IDictionary<T, List<StatusInfo>> map, bool clearAll) {
			// Every removed entry gets Term before being dropped, on both branches.
			if (clearAll) {
				foreach (var pair in map) {
					foreach (var item in pair.Value) {
						item.Term();
					}
					pair.Value.Clear();
				}
				map.Clear();
			}
			else {
				// Removes the oldest entry of each bucket, so for a per-element effect one
				// application per element ends, not one in total.
				var removeKeyList = new List<T>();
				// 모든 리스트의 가장 첫 번째 요소를 삭제함
				foreach (var pair in map) {
					if (pair.Value.Count > 0) {
						pair.Value[0].Term();
						pair.Value.RemoveAt(0);
					}

					if (pair.Value.Count == 0) {
						removeKeyList.Add(pair.Key);
					}
				}
				foreach (var key in removeKeyList) {
					map.Remove(key);
				}
				if (map.Count == 0) {
					map.Clear();
				}
			}
		}

		// 리스트의 첫번째 요소만 삭제
		private void ClearStatusList(List<StatusInfo> list, bool clearAll) {
			// Same rules as ClearStatusMap for a plain list: all entries, or only the oldest, each
			// receiving Term.
			if (clearAll) {
				list.ForEach(item => {item.Term();});
				list.Clear();
			}
			else {
				if (list.Count > 0) {
					list[0].Term();
					list.RemoveAt(0);
				}
				if (list.Count == 0) {
					list.Clear();
				}
			}
		}

		public IEnumerable<StatusInfo> GetStatusList() {
			// Flattens every stored entry into one sequence regardless of shape; order follows
			// dictionary enumeration, not insertion time across effects.
			return this.StatusInfos.SelectMany(infoSet => {
				var effect = infoSet.Key;

				if (effect.IsPerElement() || effect.IsPerStat() || effect.IsPerEssence()) {
					// The non-generic IDictionary view reads the bucket lists without knowing
					// whether the keys are SkillElement, Parameter or Essence.
					return (infoSet.Value as IDictionary).Values.Cast<List<StatusInfo>>().SelectMany(infoList => infoList);
				}
				else {
					return infoSet.Value.Cast<StatusInfo>();
				}
			});
		}

		/// <summary>
		/// Clear all status effects.
		/// </summary>
		public void ClearStatuses(IList<StatusEffect> excludeEffects = null) {
			// Excluded effects are parked here untouched (no Term) and put back after everything
			// else is cleared.
			var saveData = new Dictionary<StatusEffect, ICollection>();
			while (this.StatusInfos.Count > 0) {
				// Always takes the current first key; every pass removes that key, either here for
				// excluded effects or through ClearStatus with clearAll, so the loop ends.
				var key = this.StatusInfos.Keys.ToList()[0];
				// An excluded effect is removed before ClearStatus runs, so that call finds
				// nothing and its entries keep their state.
				if(excludeEffects != null && excludeEffects.Contains(key)) {
					saveData.Add(key, this.StatusInfos[key]);
					this.StatusInfos.Remove(key);
				}

				this.ClearStatus(key, true);
			}
			this.StatusInfos.Clear();

			foreach (var pair in saveData) {
				this.StatusInfos.Add(pair.Key , pair.Value);
			}
		}

		public void ClearStatusesExcludePermanent()
		{
			// save statuses permanent
			var permanentStatusList = new List<StatusInfo>();
			while (this.StatusInfos.Count > 0)
			{
				// Each pass records the permanent entries of the first effect and then removes
				// that effect entirely, so the loop ends when the dictionary is empty.
				var key = this.StatusInfos.Keys.ToList()[0];

				// Per element
				if (key.IsPerElement()) {
					var map = this.StatusInfos[key] as IDictionary<SkillElement, List<StatusInfo>>;
					foreach (var entry in map) {
						foreach (var info in entry.Value) {
							if (info.IsPermanent()) {
								permanentStatusList.Add(info);
							}
						}
					}
				} // Per stat
				else if (key.IsPerStat()) {
					var map = this.StatusInfos[key] as IDictionary<Parameter, List<StatusInfo>>;
					foreach (var entry in map) {
						foreach (var info in entry.Value) {
							if (info.IsPermanent()) {
								permanentStatusList.Add(info);
							}
						}
					}
				} // Per essence
				else if(key.IsPerEssence()) {
					var map = this.StatusInfos[key] as IDictionary<Essence, List<StatusInfo>>;
					foreach (var entry in map) {
						foreach (var info in entry.Value) {
							if (info.IsPermanent()) {
								permanentStatusList.Add(info);
							}
						}
					}
				} // normal
				else {
					var list = this.StatusInfos[key] as List<StatusInfo>;
					foreach (var info in list) {
						if (info.IsPermanent()) {
							permanentStatusList.Add(info);
						}
					}
				}

				// Term is called on every entry here, the permanent ones included, before they are
				// re-added below.
				this.ClearStatus(key, true);
			}
			this.StatusInfos.Clear();

			// add permanent statuses again
			foreach (var info in permanentStatusList) {
				// Re-adding through AddStatus calls Init on each saved entry and rebuilds its list
				// or subtype bucket from its parameters.
				this.AddStatus(info);
			}
		}

		/// <summary>
		/// Change the alive state.
		/// </summary>
		/// <param name="aliveState">Alive state.</param>
		public void ChangeAliveState(BattleAliveState aliveState) {
			this.AliveState = aliveState;
			this.AliveStateTurnCount = 0;
			// Entering any state other than Alive strips every non-permanent status; returning to
			// Alive keeps whatever is present.
			if(this.AliveState != BattleAliveState.Alive) {
				this.ClearStatusesExcludePermanent();
			}
		}

		/// <summary>
		/// Tick the alive state turn.
		/// </summary>
		public void TickAliveStateTurn(int turnNum) {
			this.AliveStateTurnCount += turnNum;
		}

		/// <summary>
		/// Enums are written by name and each status by its own GetProgressData; EssenceResonance,
		/// weaknesses, resistances, PartyIndex and IsInAllyParty are not included.
		/// </summary>
		public IDictionary GetProgressData() {
			IDictionary data = new Dictionary<string, object>();

			data.Add("essence", this.Essence.ToString());

			var statusList = this.GetStatusList();
			IList statusInfoList = new List<IDictionary>();
			foreach (var statusInfo in statusList) {
				statusInfoList.Add(statusInfo.GetProgressData());
			}
			data.Add("statusInfos", statusInfoList);

			data.Add("aliveState", this.AliveState.ToString());
			data.Add("aliveStateTurn", this.AliveStateTurnCount);

			return data;
		}

		/// <summary>
		/// Every key is optional: a missing or null value leaves that field as it was, and a null
		/// data argument changes nothing.
		/// </summary>
		public void ParseProgressData(IDictionary data) {
			if (data == null) {
				return;
			}

			if (data.Contains("essence") && data["essence"] != null) {
				this.Essence = (Essence) System.Enum.Parse(typeof(Essence), data["essence"].ToString());
			}

			if (data.Contains("statusInfos") && data["statusInfos"] != null) {
				var statusInfoList = data["statusInfos"] as IList;
				if (statusInfoList != null) {
					// Existing statuses are cleared, each receiving Term, only when a readable
					// list is present; the saved entries then replace them.
					this.ClearStatuses();

					foreach (var item in statusInfoList) {
						var statusInfo = new StatusInfo();
						statusInfo.ParseProgressData(item as IDictionary);
						// Saved statuses are a flat list, and AddStatus regroups each one into its
						// effect's list or subtype bucket.
						this.AddStatus(statusInfo);
					}
				}
			}

			if (data.Contains("aliveState") && data["aliveState"] != null) {
				// Sets the state directly instead of calling ChangeAliveState, so restoring a
				// non-Alive state neither strips statuses nor resets the turn count.
				this.AliveState = (BattleAliveState) System.Enum.Parse(typeof(BattleAliveState), data["aliveState"].ToString());
			}
			if (data.Contains("aliveStateTurn") && data["aliveStateTurn"] != null) {
				this.AliveStateTurnCount = int.Parse(data["aliveStateTurn"].ToString());
			}
		}
	}
}
