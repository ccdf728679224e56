/*
 * Turns timeline events between the server's nested dictionary form and trees of TimelineData,
 * builds the localized display text for events, parameters and time spans, and fetches the player
 * snapshots and avatars that the events point to. Incoming events pass through
 * ParseEventToTimeline, which recurses into sub events, before they are added to the
 * ReceiveTimelines container of TimelineMng, either by ParseTimeline page by page or by the
 * AddTimeline helpers. The CompleteReceiveTimelines and CompleteTimelinesForFollow methods then
 * walk the trees for missing snapshot keys and player IDs and pass them to
 * RegisterAndRequestPlayers, whose network callbacks fill PlayerMng's TimelinePlayers.
 * ParseRecordsToEvent builds the same dictionary shape from a local dungeon run, so that one
 * parser serves both sources.
 */
using solritor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Debug = solritor.Debug;

namespace Pelrania {
	/// <summary>
	/// Every member is static, and the class keeps no state of its own; everything it reads or
	/// writes lives in the TimelineMng, PlayerMng, DungeonMng and TextMng singletons or in the
	/// arguments.
	/// </summary>
	public class TimelineDataHelper {
		/// <summary>
		/// Batch size for snapshot-key requests: seven keys are sent by RegisterAndRequestPlayers
		/// as requests of 3, 3 and 1 keys.
		/// </summary>
		private const int MaxSnapshotKeysPerRequest = 3;

		/// <summary>
		/// Underscores are removed before a case-insensitive parse, so a name such as "ALLY_STATUS"
		/// becomes "ALLYSTATUS" and matches AllyStatus; a name with no matching member makes
		/// Enum.Parse throw ArgumentException.
		/// </summary>
		public static T GetEnumType<T>(string name) {
			return (T)Enum.Parse(typeof(T), name.Replace("_", string.Empty), true);
		}

		/// <summary>
		/// The T and Z in the pattern are copied literally, and the result is always 24 characters
		/// long (4+1+2+1+2+1+2+1+2+1+2+1+3+1), which is the exact length GetDateTimeByNetString
		/// requires.
		/// </summary>
		public static string GetDateTimeNetString(DateTime dateTime) {
			return dateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
		}

		/// <summary>
		/// Reads the digits at fixed positions (year 0–3, month 5–6, day 8–9, hour 11–12, minute
		/// 14–15, second 17–18, milliseconds 20–22) without checking the separators, and marks the
		/// result as UTC. Null or any length other than 24 gives tick zero instead of throwing;
		/// digits that form an out-of-range field make the DateTime constructor throw
		/// ArgumentOutOfRangeException.
		/// </summary>
		public static DateTime GetDateTimeByNetString(string str) {
			if (str != null && str.Length == 24) {
				// Each character minus '0' is its digit value, so the characters '1','2','3','4'
				// give 1000*1 + 100*2 + 10*3 + 4 = 1234.
				int year = 1000 * (str[0] - '0') + 100 * (str[1] - '0') + 10 * (str[2] - '0') + (str[3] - '0');
				int month = 10 * (str[5] - '0') + (str[6] - '0');
				int day = 10 * (str[8] - '0') + (str[9] - '0');
				int hour = 10 * (str[11] - '0') + (str[12] - '0');
				int minute = 10 * (str[14] - '0') + (str[15] - '0');
				int second = 10 * (str[17] - '0') + (str[18] - '0');
				int millisecond = 100 * (str[20] - '0') + 10 * (str[21] - '0') + (str[22] - '0');
				return new DateTime(year, month, day, hour, minute, second, millisecond, DateTimeKind.Utc);
			} else {
				// Tick zero, that is midnight at the start of year 1, serves as the "no date"
				// value for parsed events whose date string is malformed.
				return new DateTime(0);
			}
		}

		/// <summary>
		/// Gives "N days/hours/minutes ago" text. Both times are moved to local time before they
		/// are compared, and only the largest non-zero unit is shown: a gap of 1 day 5 hours shows
		/// the days text with 1. A date in the future, or a gap under one minute, yields an empty
		/// string.
		/// </summary>
		public static string GetDateTimeDispString(DateTime dateTime) {
			DateTime localNow = DateTimeManager.GetNowDateTime().ToLocalTime();
			DateTime localDate = dateTime.ToLocalTime();

			StringBuilder stringBuilder = new StringBuilder();
			TextTagParser textParser = new TextTagParser();

			stringBuilder.Length = 0;

			if(localDate > localNow) {
				return stringBuilder.ToString();
			}
			
			TimeSpan diff = localNow.Subtract(localDate);

			if(diff.Days > 0) {
				TextObj daysAgoTextObject = TextMng.GetTextObj("MES_Timeline_Date_DaysAgo");
				// Preset slot 0 carries the number that ParseText puts into the template read from
				// GetDispText(0); the same set-then-parse pattern is used in every text builder
				// below.
				textParser.SetPresetText(0, diff.Days.ToString());
				stringBuilder.Append(textParser.ParseText(daysAgoTextObject.GetDispText(0)));
			} else if(diff.Hours > 0) {
				TextObj hoursAgoTextObject = TextMng.GetTextObj("MES_Timeline_Date_HoursAgo"); ;
				textParser.SetPresetText(0, diff.Hours.ToString());
				stringBuilder.Append(textParser.ParseText(hoursAgoTextObject.GetDispText(0)));
			} else if(diff.Minutes > 0) {
				TextObj minutesAgoTextObject = TextMng.GetTextObj("MES_Timeline_Date_MinutesAgo"); ;
				textParser.SetPresetText(0, diff.Minutes.ToString());
				stringBuilder.Append(textParser.ParseText(minutesAgoTextObject.GetDispText(0)));
			} else {
				//省略
			}

			return stringBuilder.ToString();
		}

		/// <summary>
		/// Counts down to the end of a fixed seven-day window that starts at offeredDate. If the
		/// offer was made 6 days 22 hours ago, 2 hours remain, so Days is 0 and the hours text is
		/// shown with 2. Once the window has passed the result is empty.
		/// </summary>
		public static string GetOfferDurationString(DateTime offeredDate) {
			DateTime localNow = DateTimeManager.GetNowDateTime().ToLocalTime();
			DateTime localDate = offeredDate.AddDays(7.0).ToLocalTime();

			StringBuilder stringBuilder = new StringBuilder();
			TextTagParser textParser = new TextTagParser();

			stringBuilder.Length = 0;

			if(localNow > localDate) {
				return stringBuilder.ToString();
			}

			TimeSpan diff = localDate.Subtract(localNow);

			if(diff.Days > 0) {
				TextObj daysLeft = TextMng.GetTextObj("MES_Shop_Item_Duration_DaysLeft");
				textParser.SetPresetText(0, diff.Days.ToString());
				stringBuilder.Append(textParser.ParseText(daysLeft.GetDispText(0)));
			} else if(diff.Hours > 0) {
				TextObj hoursLeft = TextMng.GetTextObj("MES_Shop_Item_Duration_HoursLeft");
				textParser.SetPresetText(0, diff.Hours.ToString());
				stringBuilder.Append(textParser.ParseText(hoursLeft.GetDispText(0)));
			} else {
				TextObj minutesLeft = TextMng.GetTextObj("MES_Shop_Item_Duration_MinutesLeft");
				textParser.SetPresetText(0, diff.Minutes.ToString());
				stringBuilder.Append(textParser.ParseText(minutesLeft.GetDispText(0)));
			}

			return stringBuilder.ToString();
		}

		/// <summary>
		/// The difference can be negative once endDate has passed; GetTimeSpanTimeLeftString
		/// handles that case.
		/// </summary>
		public static string GetTimeLeftString(DateTime endDate) {
			DateTime localNow = DateTimeManager.GetNowDateTime().ToLocalTime();
			DateTime localDate = endDate.ToLocalTime();
			TimeSpan diff = localDate.Subtract(localNow);
			return GetTimeSpanTimeLeftString(diff);
		}

		/// <summary>
		/// Shows at most two adjacent units, picked from the largest non-zero component. With one
		/// or more days it shows days plus hours, and minutes are dropped; with one or more hours,
		/// hours plus minutes; then minutes alone, then seconds. The second unit is left out when
		/// it is zero: 2 h 0 min 45 s gives the Hours template with 2. A negative span is shown as
		/// 0 seconds.
		/// </summary>
		public static string GetTimeSpanTimeLeftString(TimeSpan diff) {
			StringBuilder stringBuilder = new StringBuilder();
			TextTagParser textParser = new TextTagParser();

			stringBuilder.Length = 0;

			if(diff.CompareTo(TimeSpan.Zero) < 0) {
				TextObj text = TextMng.GetTextObj("MES_Shop_Item_NecessaryTime_Seconds");
				textParser.SetPresetText(0, "0");
				stringBuilder.Append(textParser.ParseText(text.GetDispText(0)));
			} else if(diff.Days > 0) {
				if(diff.Hours > 0) {
					TextObj text = TextMng.GetTextObj("MES_Shop_Item_NecessaryTime_DaysHours");
					textParser.SetPresetText(0, diff.Days.ToString());
					textParser.SetPresetText(1, diff.Hours.ToString());
					stringBuilder.Append(textParser.ParseText(text.GetDispText(0)));
				} else {
					TextObj text = TextMng.GetTextObj("MES_Shop_Item_NecessaryTime_Days");
					textParser.SetPresetText(0, diff.Days.ToString());
					stringBuilder.Append(textParser.ParseText(text.GetDispText(0)));
				}
			} else if(diff.Hours > 0) {
				if(diff.Minutes > 0) {
					TextObj text = TextMng.GetTextObj("MES_Shop_Item_NecessaryTime_HoursMinutes");
					textParser.SetPresetText(0, diff.Hours.ToString());
					textParser.SetPresetText(1, diff.Minutes.ToString());
					stringBuilder.Append(textParser.ParseText(text.GetDispText(0)));
				} else {
					TextObj text = TextMng.GetTextObj("MES_Shop_Item_NecessaryTime_Hours");
					textParser.SetPresetText(0, diff.Hours.ToString());
					stringBuilder.Append(textParser.ParseText(text.GetDispText(0)));
				}
			} else if(diff.Minutes > 0) {
				TextObj text = TextMng.GetTextObj("MES_Shop_Item_NecessaryTime_Minutes");
				textParser.SetPresetText(0, diff.Minutes.ToString());
				stringBuilder.Append(textParser.ParseText(text.GetDispText(0)));
			} else {
				TextObj text = TextMng.GetTextObj("MES_Shop_Item_NecessaryTime_Seconds");
				textParser.SetPresetText(0, diff.Seconds.ToString());
				stringBuilder.Append(textParser.ParseText(text.GetDispText(0)));
			}

			return stringBuilder.ToString();
		}

		/// <summary>
		/// Date only, in local time, with year, month and day padded to four, two and two digits.
		/// </summary>
		public static string GetDateTimeQuestClearDateTimeString(DateTime dateTime) {
			return dateTime.ToLocalTime().ToString("yyyy/MM/dd");
		}

		/// <summary>
		/// Shrinks text horizontally with a size tag whose first value is a whole-number
		/// percentage. With strLength 250 and limitLength 200, the ratio is (int)(200*100/250) =
		/// 80, giving "&lt;size=80,100&gt;text&lt;/size&gt;". Text that already fits, or a negative
		/// limit, comes back unchanged, and null or empty text gives an empty string.
		/// </summary>
		public static string GetSizeReducedString(string orgStr, float strLength, float limitLength) {
			if(string.IsNullOrEmpty(orgStr)) {
				return string.Empty;
			}

			// Because limitLength >= 0 and strLength > limitLength are both required, strLength is
			// above zero whenever the division below runs.
			if(strLength > limitLength && limitLength >= 0) {
				StringBuilder stringBuilder = new StringBuilder();
				// The int cast drops the fraction before the value is stored as a float, so the
				// appended number never has decimals (a width of 66.6 percent becomes 66).
				float ratio = (int)(limitLength * 100 / strLength);

				stringBuilder.Length = 0;

				stringBuilder.Append("<size=");
				stringBuilder.Append(ratio);
				stringBuilder.Append(",100>");
				stringBuilder.Append(orgStr);
				stringBuilder.Append("</size>");

				return stringBuilder.ToString();
			} else {
				return orgStr;
			}
		}

		/// <summary>
		/// Same rule as GetSizeReducedString, but it returns a scale instead of a tag, and the x
		/// factor keeps its fraction: 200/250 gives (0.8, 1). Null or empty text, text that fits,
		/// and a negative limit all give (1, 1).
		/// </summary>
		public static Vector2 GetSizeReduceRatio(string orgStr, float strLength, float limitLength) {
			if(string.IsNullOrEmpty(orgStr)) {
				return Vector2.one;
			}

			if(strLength > limitLength && limitLength >= 0) {
				return new Vector2(limitLength / strLength, 1);
			}

			return Vector2.one;
		}

		/// <summary>
		/// Builds one event's text in two steps: it chooses a localized template key from the event
		/// type and some of its parameters, then replaces every "{ParamType}" placeholder in that
		/// template with the text GetTimelineParamText gives for the matching parameter.
		/// </summary>
		public static string GetEventDispString(TimelineData tl) {
			StringBuilder stringBuilder = new StringBuilder();
			TextTagParser textParser = new TextTagParser();

			stringBuilder.Length = 0;

			TextObj text;
			switch(tl.EventType) {
				case TimelineEventType.AllyStatus:
				case TimelineEventType.EnemyStatus: {
					TimelineParam statusNameParam = tl.SearchParam(TimelineParamType.StatusName);
					TimelineParam statusParam = tl.SearchParam(TimelineParamType.StatusParameter);
					if(statusNameParam != null) {
						// A Cover status below 100 uses the "_Cover_Uncertain" variant and 100 or
						// more uses "_Cover"; int.Parse throws FormatException if the parameter is
						// not an integer.
						if(statusNameParam.Value == "Cover" && statusParam != null) {
							if(int.Parse(statusParam.Value) < 100) {
								text = TextMng.GetTextObj("MES_Timeline_Event_" + tl.EventType.ToString() + "_Cover_Uncertain");
							} else {
								text = TextMng.GetTextObj("MES_Timeline_Event_" + tl.EventType.ToString() + "_Cover");
							}
						} else if(statusParam != null) {
							// For any other status the name and the parameter both go into the
							// key, so a status named N with parameter 2 on AllyStatus looks up
							// "MES_Timeline_Event_AllyStatus_N_2".
							text = TextMng.GetTextObj("MES_Timeline_Event_" + tl.EventType.ToString() + "_" + statusNameParam.Value + "_" + statusParam.Value);
						} else {
							text = TextMng.GetTextObj("MES_Timeline_Event_" + tl.EventType.ToString() + "_" + statusNameParam.Value);
						}
					} else {
						text = TextMng.GetTextObj("MES_Timeline_Event_" + tl.EventType.ToString());
					}
					stringBuilder.Append(textParser.ParseText(text.GetDispText(0)));
					break;
				}
				case TimelineEventType.AllyHaste:
				case TimelineEventType.EnemyHaste:
				case TimelineEventType.AllyDelay:
				case TimelineEventType.EnemyDelay: {
					TimelineParam skillNameParam = tl.SearchParam(TimelineParamType.SkillName);
					string skillName = null;
					if(skillNameParam != null) {
						skillName = skillNameParam.Value;
					}
					// A missing SkillName parameter and an empty value both choose the
					// "_Unspecified" template.
					if(string.IsNullOrEmpty(skillName)) {
						text = TextMng.GetTextObj("MES_Timeline_Event_" + tl.EventType.ToString() + "_Unspecified");
					} else {
						text = TextMng.GetTextObj("MES_Timeline_Event_" + tl.EventType.ToString());
					}
					stringBuilder.Append(textParser.ParseText(text.GetDispText(0)));
					break;
				}
				
				case TimelineEventType.BuyItem:
				case TimelineEventType.SellItem:
				case TimelineEventType.OfferItem:
				case TimelineEventType.ClaimItem:
				case TimelineEventType.ItemPurchased:
				case TimelineEventType.AlchemyItem:
				case TimelineEventType.StartAlchemyItem:
				case TimelineEventType.StartBattle:
				case TimelineEventType.GetItem: {
					// A missing Num counts as one. Only a count above one selects "_Multi": a
					// StartBattle built by ParseRecordsToEvent with three enemies therefore uses
					// "MES_Timeline_Event_StartBattle_Multi".
					TimelineParam numParam = tl.SearchParam(TimelineParamType.Num);
					int multipleNum = 1;
					if(numParam != null) {
						multipleNum = int.Parse(numParam.Value);
					}
					if(multipleNum > 1) {
						text = TextMng.GetTextObj("MES_Timeline_Event_" + tl.EventType.ToString() + "_Multi");
					} else {
						text = TextMng.GetTextObj("MES_Timeline_Event_" + tl.EventType.ToString());
					}
					stringBuilder.Append(textParser.ParseText(text.GetDispText(0)));
					break;
				}
				default: {
					text = TextMng.GetTextObj("MES_Timeline_Event_" + tl.EventType.ToString());
					stringBuilder.Append(textParser.ParseText(text.GetDispText(0)));
					break;
				}
			}

			// Replace works on the whole builder, so the first parameter of a given placeholder
			// type fills every occurrence of it, and later parameters that map to the same
			// placeholder find nothing left to replace.
			if(tl.Params != null) {
				foreach(TimelineParam param in tl.Params) {
					TimelineParamType paramType = param.ParamType;
					TimelineParam subParam = null;
					// The ActorId placeholder is renamed to {PlayerName} for events whose actor is
					// an ally and to {EnemyName} otherwise; the empty marker parameter tells
					// GetTimelineParamText how to resolve the ID.
					if(param.ParamType == TimelineParamType.ActorId) {
						if(TimelineExtensions.IsActorAlly(tl.EventType)) {
							paramType = TimelineParamType.PlayerName;
						} else {
							paramType = TimelineParamType.EnemyName;
						}
						subParam = new TimelineParam(paramType, string.Empty);
					} else if(param.ParamType == TimelineParamType.TargetId) {
						if(TimelineExtensions.IsActorEnemy(tl.EventType)) {
							paramType = TimelineParamType.PlayerName;
						} else {
							paramType = TimelineParamType.EnemyName;
						}
						subParam = new TimelineParam(paramType, string.Empty);
					} else if(param.ParamType == TimelineParamType.ItemName || param.ParamType == TimelineParamType.EnemyName) {
						// For items and enemies the event's Num parameter is passed along so the
						// name can be made plural. The experience events are left out: in the
						// GetExp event that ParseRecordsToEvent builds, Num holds the amount of
						// experience and not a count.
						if(tl.EventType != TimelineEventType.GetExp && tl.EventType != TimelineEventType.EnemyCollectExp && tl.EventType != TimelineEventType.EnemyCollectAddExp && tl.EventType != TimelineEventType.AllyCollectExp && tl.EventType != TimelineEventType.AllyCollectAddExp) {
							subParam = tl.SearchParam(TimelineParamType.Num);
						}
					}
					stringBuilder.Replace("{" + paramType + "}", GetTimelineParamText(param, subParam));
				}
			}

			return stringBuilder.ToString();
		}

		/// <summary>
		/// Turns one parameter into display text. The string value is looked up in the way its
		/// ParamType asks for, and subParam either supplies a count that decides singular or plural
		/// or marks whether an actor or target ID belongs to a player or an enemy. A null
		/// parameter, None, and any type without a case here all give an empty string.
		/// </summary>
		public static string GetTimelineParamText(TimelineParam param, TimelineParam subParam = null) {
			if(param == null) {
				return string.Empty;
			}

			switch(param.ParamType) {
				case TimelineParamType.None:
					return string.Empty;
				case TimelineParamType.TownName:
				case TimelineParamType.DungeonName: {
					TextObj text = TextMng.GetTextObj("MES_" + param.Value);
					return text.GetDispText(0);
				}
				case TimelineParamType.ShopName: {
					TextObj text = TextMng.GetTextObj("MES_" + param.Value);
					return text.GetDispText(0);
				}
				case TimelineParamType.ItemName: {
					// The equipment, consumable and ingredient tables are tried in that order, and
					// the first that knows the ID supplies the name. An ID none of them knows
					// leaves the switch and gives an empty string.
					if(EquipmentData.IsValidID(param.Value)) {
						// The plural form is chosen when the count parameter is above one;
						// int.Parse throws if its value is not an integer.
						return EquipmentData.GetDispName(param.Value, subParam != null && int.Parse(subParam.Value) > 1);
					} else if(ConsumableItemData.IsValidID(param.Value)) {
						return ConsumableItemData.GetDispName(param.Value, subParam != null && int.Parse(subParam.Value) > 1);
					} else if(IngredientItemData.IsValidID(param.Value)) {
						return IngredientItemData.GetDispName(param.Value, subParam != null && int.Parse(subParam.Value) > 1);
					}
					break;
				}
				case TimelineParamType.EnemyName: {
					return EnemyData.GetDispName(param.Value, subParam != null && int.Parse(subParam.Value) > 1);
				}
				case TimelineParamType.PlayerName:
					return param.Value;
				case TimelineParamType.SkillName: {
					return SkillData.GetDispName(param.Value);
				}
				case TimelineParamType.JobName: {
					TextObj text = TextMng.GetTextObj("MES_Job_" + param.Value);
					return text.GetDispText(0);
				}
				case TimelineParamType.StatusName: {
					if(subParam != null && subParam.ParamType == TimelineParamType.StatusParameter) {
						// The value is parsed into StatusEffect and turned back into a string, so
						// the key uses the enum's own spelling whatever the case of the stored
						// value. GetEventDispString passes no subParam for a status name, so from
						// there the plain "MES_Status_" key is used.
						StatusEffect statusEffect = (StatusEffect)Enum.Parse(typeof(StatusEffect), param.Value, true);
						TextObj text = TextMng.GetTextObj("MES_Status_" + statusEffect.ToString() + "_" + subParam.Value);
						return text.GetDispText(0);
					} else {
						StatusEffect statusEffect = (StatusEffect)Enum.Parse(typeof(StatusEffect), param.Value, true);
						TextObj text = TextMng.GetTextObj("MES_Status_" + statusEffect.ToString());
						return text.GetDispText(0);
					}
				}
				case TimelineParamType.FriendshipLevel: {
					FriendshipLevel level = (FriendshipLevel)Enum.Parse(typeof(FriendshipLevel), param.Value, true);
					TextObj text = TextMng.GetTextObj("MES_FriendshipLevel_" + level.ToString());
					return text.GetDispText(0);
				}
				case TimelineParamType.Damage:
				case TimelineParamType.Num:
				case TimelineParamType.Life:
					// Parsed as a float and then truncated, so "12.7" is shown as "12"; a value
					// that is not a number makes float.Parse throw.
					return ((int)(float.Parse(param.Value))).ToString();
				case TimelineParamType.String:
					return param.Value;
				case TimelineParamType.ActorId:
				case TimelineParamType.TargetId:
					// With a PlayerName marker the ID is looked up in PlayerMng's own player
					// search, and the raw ID is returned if no player is found. With an EnemyName
					// marker the ID becomes a "MES_" text key. Without a marker the raw ID is
					// returned.
					if(subParam != null) {
						if(subParam.ParamType == TimelineParamType.PlayerName) {
							PlayerData player = PlayerMng.GetInstance().SearchPlayerByPlayerID(param.Value);
							if(player != null) {
								return player.Name;
							}
						} else if(subParam.ParamType == TimelineParamType.EnemyName) {
							TextObj text = TextMng.GetTextObj("MES_" + param.Value);
							return text.GetDispText(0);
						}
					}
					return param.Value;
			}

			return string.Empty;
		}

		/// <summary>
		/// Fills tl from one server event dictionary. Each field is copied only when its key is
		/// present with a non-null value, so absent keys leave whatever tl already held. An unknown
		/// type string makes Enum.Parse throw, and a malformed date becomes tick zero. tlLevel is
		/// the nesting depth, and callers pass 0 for a root event.
		/// </summary>
		public static void ParseEventToTimeline(TimelineData tl, IDictionary ev, int tlLevel) {
			if(ev.Contains("key") && ev["key"] != null) {
				tl.Key = ev["key"].ToString();
			}

			if(ev.Contains("type") && ev["type"] != null) {
				tl.EventType = (TimelineEventType)Enum.Parse(typeof(TimelineEventType), ev["type"].ToString(), true);
			}

			if(ev.Contains("date") && ev["date"] != null) {
				tl.Date = GetDateTimeByNetString(ev["date"].ToString());
			}

			if(ev.Contains("snapshotKey") && ev["snapshotKey"] != null) {
				tl.SnapshotKey = ev["snapshotKey"].ToString();
			}

			if(ev.Contains("parameters") && ev["parameters"] != null) {
				IList parameters = ev["parameters"] as IList;
				if(parameters != null) {
					int num = parameters.Count;
					// ParamNum follows the list length even when that is zero, but Params is only
					// replaced when there is at least one entry, so an empty list leaves the old
					// array in place.
					tl.ParamNum = num;
					if (num > 0) {
						TimelineParam[] parameters2 = new TimelineParam[num];
						Debug.Assert(parameters2 != null);
						tl.Params = parameters2;
						for(int i = 0; i < num; i++) {
							// Each entry must be a dictionary. Any other entry gives null here,
							// and the Contains call below then throws NullReferenceException.
							IDictionary param = parameters[i] as IDictionary;

							TimelineParam timelineParam = new TimelineParam();
							Debug.Assert(timelineParam != null);
							tl.Params[i] = timelineParam;
							
							if(param.Contains("type") && param["type"] != null) {
								timelineParam.ParamType = (TimelineParamType)Enum.Parse(typeof(TimelineParamType), param["type"].ToString(), true);
							}

							if(param.Contains("value") && param["value"] != null) {
								// The raw object is stored as it came, so numbers added by
								// ParseRecordsToEvent stay numbers until TimelineParam converts
								// them.
								timelineParam.ValueObject = param["value"];
							}
						}
					}
				}
			}

			if(ev.Contains("subEvents") && ev["subEvents"] != null) {
				IList subEvents = ev["subEvents"] as IList;
				if(subEvents != null) {
					// Sub events are read only at levels 0, 1 and 2. The deepest nodes are
					// therefore at level 3, and their own "subEvents" entries are ignored, leaving
					// SubEventNum and SubEvents untouched.
					if(tlLevel >= 0 && tlLevel < 3) {
						int num = subEvents.Count;
						tl.SubEventNum = num;
						if (num > 0) {
							TimelineData[] subEvents2 = new TimelineData[num];
							Debug.Assert(subEvents2 != null);
							tl.SubEvents = subEvents2;
							for(int i = 0; i < num; i++) {
								TimelineData subEvent = new TimelineData();
								Debug.Assert(subEvent != null);
								// Each child takes its parent's PlayerID, because the snapshot
								// searches below look players up through every node's own
								// PlayerID.
								subEvent.PlayerID = tl.PlayerID;
								tl.SubEvents[i] = subEvent;
								ParseEventToTimeline(subEvent, subEvents[i] as IDictionary, tlLevel + 1);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes tl back into event-dictionary form. The type is stored as the enum value and not
		/// as a string; ParseEventToTimeline calls ToString before parsing, so either form reads
		/// back. The loops trust ParamNum and SubEventNum, so each must not be larger than the
		/// length of its array.
		/// </summary>
		public static void ParseTimelineToEvent(IDictionary ev, TimelineData tl, int tlLevel) {
			ev["key"] = tl.Key;
			ev["type"] = tl.EventType;
			ev["date"] = GetDateTimeNetString(tl.Date);
			// An empty snapshot key is left out instead of being written as an empty string.
			if(!string.IsNullOrEmpty(tl.SnapshotKey)) {
				ev["snapshotKey"] = tl.SnapshotKey;
			}

			if(tl.ParamNum > 0) {
				IList paramsList = new List<IDictionary>();
				ev["parameters"] = paramsList;
				for(int i = 0; i < tl.ParamNum; i++) {
					IDictionary param = new Dictionary<string, object>();
					paramsList.Add(param);
					param["type"] = tl.Params[i].ParamType;
					param["value"] = tl.Params[i].ValueObject;
				}
			}

			// This assertion runs on every call, including nodes without sub events, and accepts
			// only levels 0 to 2.
			Debug.Assert(tlLevel >= 0 && tlLevel < 3);
			
			if(tl.SubEventNum > 0) {
				IList subEventsList = new List<IDictionary>();
				ev["subEvents"] = subEventsList;
				for(int i = 0; i < tl.SubEventNum; i++) {
					IDictionary subEvent = new Dictionary<string, object>();
					subEventsList.Add(subEvent);
					ParseTimelineToEvent(subEvent, tl.SubEvents[i], tlLevel + 1);
				}
			}
		}

		/// <summary>
		/// Adds an already built timeline to the shared received container; what isOverwrite does
		/// is up to TimelineContainer.AddTimeline.
		/// </summary>
		public static void AddTimelineToReceiveTimelines(TimelineData tl, bool isOverwrite = false) {
			TimelineContainer timelines = TimelineMng.GetInstance().ReceiveTimelines;
			timelines.AddTimeline(tl, isOverwrite);
		}

		/// <summary>
		/// The event is attributed to the local player from GameSave and parsed at level 0. Unlike
		/// ParseTimeline, no placeholder sub event is added.
		/// </summary>
		public static void AddTimelineToReceiveTimelines(IDictionary ev, bool isOverwrite = false) {
			TimelineData timeline = new TimelineData();
			Debug.Assert(timeline != null);
			timeline.PlayerID = GameSave.PlayerID;
			ParseEventToTimeline(timeline, ev, 0);
			AddTimelineToReceiveTimelines(timeline, isOverwrite);
		}

		public static void AddTimelinesToReceiveTimelines(List<TimelineData> timelines, bool isOverwrite = false) {
			foreach(TimelineData tl in timelines) {
				AddTimelineToReceiveTimelines(tl, isOverwrite);
			}
		}

		/// <summary>
		/// The foreach casts each entry to IDictionary, so an entry of any other type throws
		/// InvalidCastException.
		/// </summary>
		public static void AddTimelinesToReceiveTimelines(IList evList, bool isOverwrite = false) {
			foreach(IDictionary ev in evList) {
				AddTimelineToReceiveTimelines(ev, isOverwrite);
			}
		}

		/// <summary>
		/// Gathers the snapshot keys that PlayerMng does not yet hold and the player IDs of events
		/// without a key from every received timeline, then requests both. The keys come in a
		/// HashSet, so each key is requested only once; IDs are kept in a list and can repeat. The
		/// overloads below differ only in where the timelines come from.
		/// </summary>
		public static void CompleteReceiveTimelines() {
			HashSet<string> keyList = new HashSet<string>();
			List<string> idList = new List<string>();
			GetIncompleteSnapshotKeyList(TimelineMng.GetInstance().ReceiveTimelines.GetTimelineList(), keyList, idList);
			RegisterAndRequestPlayers(keyList);
			RegisterAndRequestPlayers(idList);
		}

		public static void CompleteReceiveTimelines(TimelineContainer timelines) {
			HashSet<string> keyList = new HashSet<string>();
			List<string> idList = new List<string>();
			GetIncompleteSnapshotKeyList(timelines.GetTimelineList(), keyList, idList);
			RegisterAndRequestPlayers(keyList);
			RegisterAndRequestPlayers(idList);
		}

		public static void CompleteReceiveTimelines(TimelineData timelines) {
			HashSet<string> keyList = new HashSet<string>();
			List<string> idList = new List<string>();
			GetIncompleteSnapshotKeyList(new List<TimelineData> { timelines }, keyList, idList);
			RegisterAndRequestPlayers(keyList);
			RegisterAndRequestPlayers(idList);
		}

		public static void CompleteTimelinesForFollow(TimelineContainer timelines) {
			HashSet<string> keyList = new HashSet<string>();
			List<string> idList = new List<string>();
			GetIncompleteSnapshotKeyList(timelines.GetTimelineList(), keyList, idList);
			RegisterAndRequestPlayers(keyList);
			RegisterAndRequestPlayers(idList);
		}

		/// <summary>
		/// Spreads the work for one received snapshot over several frames: every yield returns
		/// null, so the lookup, the creation of a new player, the parsing and the registration each
		/// run on a later frame. AddPlayer is called for a player that was found as well as for a
		/// new one.
		/// </summary>
		private static IEnumerator AddPlayerCoroutine(IDictionary<string, object> snapshotDic, string playerID) {
			string snapshotKey = snapshotDic["key"].ToString();
			PlayerData player = PlayerMng.GetInstance().TimelinePlayers.SearchPlayerByPlayerID(playerID, snapshotKey);
			yield return null;
			if(player == null) {
				player = new PlayerData();
			}
			yield return null;
			PlayerDataHelper.ParseToPlayer(snapshotDic, player);
			yield return null;
			player.SnapshotKey = snapshotKey;
			player.SnapshotReceived = true;
			PlayerMng.GetInstance().TimelinePlayers.AddPlayer(player);

			yield return null;
		}

		/// <summary>
		/// Asks the server for snapshots by key, at most MaxSnapshotKeysPerRequest keys per
		/// request. Each response maps player IDs to lists of snapshots, and every snapshot is
		/// handed to AddPlayerCoroutine on the network service. The same callback then requests
		/// avatars for all player IDs in that response. A null or empty set sends nothing.
		/// </summary>
		public static void RegisterAndRequestPlayers(HashSet<string> snapshotKeys) {
			if(snapshotKeys != null && snapshotKeys.Count > 0) {
				List<string> list = snapshotKeys.ToList();
				for(int i = 0; i < list.Count; i += MaxSnapshotKeysPerRequest) {
					// The last batch takes whatever is left: with 7 keys, i = 6 gives Min(3, 1) =
					// 1.
					int num = Mathf.Min(MaxSnapshotKeysPerRequest, (list.Count - i));
					NetRequest request = NetRequestFactory.BuildGetSnapshotsRequest(list.GetRange(i, num));
					request.Callback += (response) => {
						HashSet<string> ids = new HashSet<string>();
						// The callback expects a "snapshots" dictionary in the response; if it is
						// missing, the Keys access throws inside the callback.
						IDictionary snapshots = response["snapshots"] as IDictionary;
						foreach(string key in snapshots.Keys) {
							ids.Add(key);
							List<object> snapshotsList = snapshots[key] as List<object>;
							foreach(object snapshot in snapshotsList) {
								IDictionary<string, object> snapshotDic = snapshot as IDictionary<string, object>;
								NetServiceLocator.GetService().StartCoroutine(AddPlayerCoroutine(snapshotDic, key));
							}
						}
						if(ids.Count > 0) {
							NetRequest avatarRequest = NetRequestFactory.BuildGetAvatarsRequest(ids.ToList()); ;
							avatarRequest.Callback += (response2) => {
								IDictionary avatars = response2["avatars"] as IDictionary;
								foreach(string key in avatars.Keys) {
									// A player can have several snapshots in TimelinePlayers, and
									// the face data is applied to each snapshot of that ID.
									foreach(PlayerData player in PlayerMng.GetInstance().TimelinePlayers.GetAllSnapshots(key)) {
										if(player != null) {
											PlayerDataHelper.ParseFace(player.FaceData, avatars[key] as IDictionary);
											player.FaceDataReceived = true;
										}
									}
								}
							};
							NetServiceLocator.GetService().SendRequest(avatarRequest);
						}
					};
					NetServiceLocator.GetService().SendRequest(request);
				}
			}
		}

		/// <summary>
		/// Asks for avatars and snapshots by player ID. Before any request is sent, an empty
		/// PlayerData that carries only the ID is registered for each ID that TimelinePlayers does
		/// not contain yet, so that the avatar callback can find it by ID. A repeated ID is skipped
		/// because its first copy is already registered.
		/// </summary>
		public static void RegisterAndRequestPlayers(List<string> playerIDs) {
			if(playerIDs != null && playerIDs.Count > 0) {
				for(int i = 0; i < playerIDs.Count; i++) {
					if(PlayerMng.GetInstance().TimelinePlayers.ContainsPlayer(playerIDs[i])) {
						continue;
					}

					PlayerData player = new PlayerData();
					Debug.Assert(player != null);
					player.PlayerID = playerIDs[i];
					PlayerMng.GetInstance().TimelinePlayers.AddPlayer(player);
				}

				// The full list, repeats included, goes into the avatar request, and the avatar
				// callback writes face data only onto players it can find by ID.
				NetRequest request1 = NetRequestFactory.BuildGetAvatarsRequest(playerIDs);
				request1.Callback += (response) => {
					IDictionary avatars = response["avatars"] as IDictionary;
					foreach(string key in avatars.Keys) {
						PlayerData player = PlayerMng.GetInstance().TimelinePlayers.SearchPlayerByPlayerID(key);
						if(player != null) {
							PlayerDataHelper.ParseFace(player.FaceData, avatars[key] as IDictionary);
							player.FaceDataReceived = true;
						}
					}
				};
				NetServiceLocator.GetService().SendRequest(request1);
				
				// The null argument means no snapshot keys are given, so snapshots are requested
				// by player ID only.
				NetRequest request0 = NetRequestFactory.BuildGetSnapshotsRequest(null, playerIDs); ;
				request0.Callback += (response) => {
					IDictionary snapshots = response["snapshots"] as IDictionary;
					foreach(string key in snapshots.Keys) {
						List<object> snapshotsList = snapshots[key] as List<object>;
						foreach(object snapshot in snapshotsList) {
							IDictionary<string, object> snapshotDic = snapshot as IDictionary<string, object>;
							string snapshotKey = snapshotDic["key"].ToString();
							// A snapshot is matched by player ID together with its own key. One
							// with no matching entry gets a new PlayerData, and only new ones are
							// added, so a snapshot already present is updated in place.
							PlayerData player = PlayerMng.GetInstance().TimelinePlayers.SearchPlayerByPlayerID(key, snapshotKey);
							bool isNewPlayer = false;
							if(player == null) {
								isNewPlayer = true;
								player = new PlayerData();
							}
							PlayerDataHelper.ParseToPlayer(snapshotDic, player);
							player.SnapshotKey = snapshotKey;
							player.SnapshotReceived = true;
							if(isNewPlayer) {
								PlayerMng.GetInstance().TimelinePlayers.AddPlayer(player);
							}
						}
					}
				};
				NetServiceLocator.GetService().SendRequest(request0);
			}
		}

		/// <summary>
		/// Loads one page of the local player's timeline into ReceiveTimelines. A start of zero or
		/// less clears the container first. Each event is parsed at level 0, given a placeholder
		/// sub event where its type needs one, and added without overwriting.
		/// </summary>
		public static void ParseTimeline(IDictionary<string, object> data, int start, int num) {
			TimelineContainer timelines = TimelineMng.GetInstance().ReceiveTimelines;
			if(start <= 0) {
				timelines.DeleteTimelineAll();
			}

			IList timelineList = data["timeline"] as IList;
			if(timelineList != null) {
				int oldNum = timelines.GetTimelineNum();
				foreach(IDictionary ev in timelineList) {
					TimelineData timeline = new TimelineData();
					Debug.Assert(timeline != null);
					timeline.PlayerID = GameSave.PlayerID;

					ParseEventToTimeline(timeline, ev, 0);

					ConnectDummySubEvent(timeline);

					timelines.AddTimeline(timeline, false);
				}

				int newNum = timelines.GetTimelineNum();
				// The end of the list is reached when the server returned fewer than num events,
				// or when the count did not grow at all (an empty page, or only duplicates). With
				// num 20 and 12 events returned, SetMaxTimeline fixes the maximum at the new
				// count.
				if(timelineList.Count < num || newNum <= oldNum) {
					timelines.SetMaxTimeline(newNum);
					Debug.Print("タイムライン取得完了 max:" + newNum);
				}
			}
		}

		/// <summary>
		/// Same paging rules as ParseTimeline, but into a caller-supplied container for the
		/// followed player, with that player's ID on every event; a null container is ignored.
		/// </summary>
		public static void ParseTimelineForFollow(TimelineContainer timelines, string playerID, IList evList, int start, int num) {
			if(timelines == null) {
				return;
			}

			if(start <= 0) {
				timelines.DeleteTimelineAll();
			}

			if(evList != null) {
				int oldNum = timelines.GetTimelineNum();
				foreach(IDictionary ev in evList) {
					TimelineData timeline = new TimelineData();
					Debug.Assert(timeline != null);
					timeline.PlayerID = playerID;

					ParseEventToTimeline(timeline, ev, 0);

					ConnectDummySubEvent(timeline);

					timelines.AddTimeline(timeline, false);
				}

				int newNum = timelines.GetTimelineNum();
				if(evList.Count < num || newNum <= oldNum) {
					timelines.SetMaxTimeline(newNum);
					Debug.Print("タイムライン取得完了 id:" + playerID + " max:" + newNum);
				}
			}
		}

		/// <summary>
		/// Rebuilds the current dungeon run as a timeline from the local records and overwrites the
		/// received entry with the same key. This only happens when the dungeon has a timeline key
		/// and that timeline was already received, and the received entry's date is reused.
		/// Acquisition data is passed only after a finished, won run, so the DungeonResult sub
		/// event only appears then.
		/// </summary>
		public static void ParseCurrentRecordsAndAddToReceiveTimelines() {
			string timelineKey = DungeonMng.GetInstance().GetTimelineKey();
			if(!string.IsNullOrEmpty(timelineKey)) {
				TimelineData targetTimeline = TimelineMng.GetInstance().ReceiveTimelines.SearchTimelineByKey(timelineKey);
				if(targetTimeline != null) {
					TimelineData newTimeline = new TimelineData();
					newTimeline.PlayerID = GameSave.PlayerID;
					ParseRecordsToTimeline(newTimeline, DungeonMng.GetInstance().LocalRecorder.Records,
						DungeonMng.GetInstance().GetDungeonData(),
						DungeonMng.GetInstance().IsFinish() && DungeonMng.GetInstance().IsWin() ? BattleAcquisitionData.Acquisition : null,
						timelineKey, targetTimeline.Date);
					TimelineMng.GetInstance().ReceiveTimelines.AddTimeline(newTimeline, true);
				}
			}
		}

		/// <summary>
		/// Records are first turned into an event dictionary and then parsed at level 0, so they go
		/// through the same parser as server data, including its depth limit.
		/// </summary>
		public static void ParseRecordsToTimeline(TimelineData timeline, IList records, IDictionary dungeon, BattleAcquisitionData acquisition, string timelineKey, DateTime timelineDate) {
			if (timeline == null) {
				return;
			}
			if (records == null || dungeon == null) {
				return;
			}

			IDictionary ev = new Dictionary<string, object>();

			ParseRecordsToEvent(ev, records, dungeon, acquisition, timelineKey, timelineDate);

			ParseEventToTimeline(timeline, ev, 0);
		}

		/// <summary>
		/// Builds a GoToDungeon event for one run. Its parameters are the dungeon ID and the local
		/// player's name. Its sub events come in this order: one PartyMemberJoin per party member,
		/// one UseConsumableItem per valid selected consumable, then for each floor a NextFloor
		/// followed by one StartBattle per battle, and finally DungeonResult when acquisition is
		/// given. Every date is timelineDate, and only the root event gets a key.
		/// </summary>
		public static void ParseRecordsToEvent(IDictionary ev, IList records, IDictionary dungeon, BattleAcquisitionData acquisition, string timelineKey, DateTime timelineDate) {
			if (ev == null) {
				return;
			}
			if (records == null || dungeon == null) {
				return;
			}

			string dungeonId = string.Empty;
			if(dungeon.Contains("id") && dungeon["id"] != null) {
				dungeonId = dungeon["id"].ToString();
			}
			
			// The dictionary is cleared only after the null checks pass, so on invalid input the
			// caller's dictionary is left as it was.
			ev.Clear();

			ev.Add("key", timelineKey);
			ev.Add("type", TimelineEventType.GoToDungeon.ToString());
			ev.Add("date", GetDateTimeNetString(timelineDate));
			IList eventParameters = new List<object>();
			ev.Add("parameters", eventParameters);
			
			{
				IDictionary eventParameter = new Dictionary<string, object>();
				eventParameter.Add("type", TimelineParamType.DungeonName.ToString());
				eventParameter.Add("value", dungeonId);
				eventParameters.Add(eventParameter);
			}
			// The text names who set off (MES_Timeline_Event_GoToDungeon), as the server records it.
			eventParameters.Add(new Dictionary<string, object> { { "type", TimelineParamType.PlayerName.ToString() }, { "value", PlayerMng.GetInstance().MyPlayer.GetActorName() } });

			IList eventSubEvents = new List<object>();
			ev.Add("subEvents", eventSubEvents);

			int num = PlayerMng.GetInstance().PartyPlayers.GetPlayerNum();
			for(int i = 0; i < num; i++) {
				PlayerData player = PlayerMng.GetInstance().PartyPlayers.GetPlayerByIndex(i);
				IDictionary eventSubEvent = new Dictionary<string, object>();
				eventSubEvents.Add(eventSubEvent);

				eventSubEvent.Add("type", TimelineEventType.PartyMemberJoin.ToString());
				eventSubEvent.Add("date", GetDateTimeNetString(timelineDate));
				eventParameters = new List<object>();
				eventSubEvent.Add("parameters", eventParameters);
				
				{
					IDictionary eventParameter = new Dictionary<string, object>();
					eventParameter.Add("type", TimelineParamType.PlayerId.ToString());
					eventParameter.Add("value", player.GetActorID());
					eventParameters.Add(eventParameter);
				}

				{
					IDictionary eventParameter = new Dictionary<string, object>();
					eventParameter.Add("type", TimelineParamType.PlayerName.ToString());
					eventParameter.Add("value", player.GetActorName());
					eventParameters.Add(eventParameter);
				}
			}

			List<string> usedList = InventoryData.Inventory.SelectedConsumableItemList;
			foreach(string used in usedList) {
				// Selected consumable IDs that the consumable table does not recognize are
				// skipped.
				if(ConsumableItemData.IsValidID(used)) {
					IDictionary eventSubEvent = new Dictionary<string, object>();
					eventSubEvents.Add(eventSubEvent);

					eventSubEvent.Add("type", TimelineEventType.UseConsumableItem.ToString());
					eventSubEvent.Add("date", GetDateTimeNetString(timelineDate));
					eventParameters = new List<object>();
					eventSubEvent.Add("parameters", eventParameters);

					IDictionary eventParameter = new Dictionary<string, object>();
					eventParameter.Add("type", TimelineParamType.ItemName.ToString());
					eventParameter.Add("value", used);
					eventParameters.Add(eventParameter);
					eventParameters.Add(new Dictionary<string, object> { { "type", TimelineParamType.PlayerName.ToString() }, { "value", PlayerMng.GetInstance().MyPlayer.GetActorName() } });
				}
			}

			// records is read as a list of floors, each floor as a list of battles. floorIndex is
			// incremented as soon as NextFloor is written, so during that floor's battles it is
			// 1-based: on the second floor NextFloor carries 2 and the enemy lookup reads
			// dungeon["battles"][1][battleIndex].
			int floorIndex = 0;
			int battleIndex = 0;
			foreach(IList floor in records) {
				{
					IDictionary eventSubEvent = new Dictionary<string, object>();
					eventSubEvents.Add(eventSubEvent);

					eventSubEvent.Add("type", TimelineEventType.NextFloor.ToString());
					eventSubEvent.Add("date", GetDateTimeNetString(timelineDate));
					eventParameters = new List<object>();
					eventSubEvent.Add("parameters", eventParameters);

					{
						IDictionary eventParameter = new Dictionary<string, object>();
						eventParameter.Add("type", TimelineParamType.Num.ToString());
						eventParameter.Add("value", (1 + floorIndex));
						eventParameters.Add(eventParameter);
					}
					floorIndex++;
					battleIndex = 0;
				}

				foreach (IList battle in floor) {
					IDictionary eventSubEvent = new Dictionary<string, object>();
					eventSubEvents.Add(eventSubEvent);

					eventSubEvent.Add("type", TimelineEventType.StartBattle.ToString());
					eventSubEvent.Add("date", GetDateTimeNetString(timelineDate));
					eventParameters = new List<object>();
					eventSubEvent.Add("parameters", eventParameters);

					// Counts the enemies of this battle from the dungeon definition, not from the
					// records. For enemy IDs [A, B, A], changeSet becomes {A: 2, B: 1},
					// StartBattle gets EnemyName A and Num 3, and MeetEnemyMulti A 2 and MeetEnemy
					// B 1 follow. A missing floor or battle definition leaves the name empty and
					// the count 0.
					Dictionary<string, int> changeSet = new Dictionary<string, int>();
					{
						string enemyName = string.Empty;
						int enemyNum = 0;
						if(dungeon.Contains("battles") && dungeon["battles"] != null) {
							IList dungList = dungeon["battles"] as IList;
							if(dungList != null && (dungList.Count > (floorIndex - 1))) {
								IList dungFloor = dungList[floorIndex - 1] as IList;
								if(dungFloor != null && (dungFloor.Count > battleIndex)) {
									IList dungBattle = dungFloor[battleIndex] as IList;
									if(dungBattle != null && dungBattle.Count > 0) {
										foreach(object dungEnemyObject in dungBattle) {
											IDictionary dungEnemy = dungEnemyObject as IDictionary;
											if(dungEnemy != null && dungEnemy.Contains("id") && dungEnemy["id"] != null) {
												string enemy = dungEnemy["id"].ToString();
												if(!string.IsNullOrEmpty(enemy)) {
													if(changeSet.ContainsKey(enemy)) {
														changeSet[enemy]++;
													} else {
														changeSet.Add(enemy, 1);
													}
													enemyNum++;

													if(string.IsNullOrEmpty(enemyName)) {
														enemyName = enemy;
													}
												}
											}
										}
									}
								}
							}
						}
						{
							IDictionary eventParameter = new Dictionary<string, object>();
							eventParameter.Add("type", TimelineParamType.EnemyName.ToString());
							eventParameter.Add("value", enemyName);
							eventParameters.Add(eventParameter);
						}
						{
							IDictionary eventParameter = new Dictionary<string, object>();
							eventParameter.Add("type", TimelineParamType.Num.ToString());
							eventParameter.Add("value", enemyNum);
							eventParameters.Add(eventParameter);
						}
					}
					// battleIndex advances only after the definition lookup, so the next battle of
					// the same floor reads the next entry.
					battleIndex++;

					IList battleSubEvents = new List<object>();
					eventSubEvent.Add("subEvents", battleSubEvents);
					
					// One meet event per distinct enemy, in the dictionary's enumeration order; a
					// count above one selects MeetEnemyMulti.
					foreach(KeyValuePair<string, int> pair in changeSet) {
						string enemyName = pair.Key;
						int enemyCount = pair.Value;
						IDictionary battleSubEvent = new Dictionary<string, object>();
						battleSubEvents.Add(battleSubEvent);

						battleSubEvent.Add("type", enemyCount > 1 ? TimelineEventType.MeetEnemyMulti.ToString() : TimelineEventType.MeetEnemy.ToString());
						battleSubEvent.Add("date", GetDateTimeNetString(timelineDate));
						eventParameters = new List<object>();
						battleSubEvent.Add("parameters", eventParameters);

						{
							IDictionary eventParameter = new Dictionary<string, object>();
							eventParameter.Add("type", TimelineParamType.EnemyName.ToString());
							eventParameter.Add("value", enemyName);
							eventParameters.Add(eventParameter);
						}

						{
							IDictionary eventParameter = new Dictionary<string, object>();
							eventParameter.Add("type", TimelineParamType.Num.ToString());
							eventParameter.Add("value", enemyCount);
							eventParameters.Add(eventParameter);
						}
					}

					// Each battle record is nested as turns, then actions.
					// Every action is copied as it is. Its parameters dictionary is turned into a
					// list of type and value entries, and parameters that are not in dictionary
					// form are dropped.
					foreach(IList actionList in (battle as IList)) {
						{
							foreach(IDictionary actionEvent in actionList) {
								IDictionary battleSubEvent = new Dictionary<string, object>();
								battleSubEvents.Add(battleSubEvent);

								IDictionary<string, object> actionDic = actionEvent as IDictionary<string, object>;
								// Only the type, date and parameters entries are copied across; a
								// parameters value that is not a string-keyed dictionary leaves
								// the sub event without parameters.
								foreach(KeyValuePair<string, object> pair in actionDic) {
									if(pair.Key == "type") {
										battleSubEvent.Add("type", pair.Value);
									} else if(pair.Key == "date") {
										battleSubEvent.Add("date", pair.Value);
									} else if(pair.Key == "parameters") {
										IDictionary<string, object> parameters3 = pair.Value as IDictionary<string, object>;
										if(parameters3 != null) {
											eventParameters = new List<object>();
											battleSubEvent.Add("parameters", eventParameters);
											foreach(KeyValuePair<string, object> pair2 in parameters3) {
												IDictionary eventParameter = new Dictionary<string, object>();
												eventParameter.Add("type", pair2.Key);
												eventParameter.Add("value", pair2.Value);
												eventParameters.Add(eventParameter);
											}
										}
									}
								}
								// A start status is told once for each status the player starts with (so not at all without one).
								if(TimelineEventType.BattleStartStatus.ToString().Equals(battleSubEvent["type"])) {
									// The original is removed from the end of the list and one
									// copy per status is appended in its place, so the copies keep
									// the action's position. A status given as a dictionary
									// contributes its "effect" value, and any other status is used
									// as it is.
									battleSubEvents.Remove(battleSubEvent);
									foreach(object status in (actionDic["parameters"] as IDictionary<string, object>)[TimelineParamType.StatusList.ToString()] as IList) {
										List<object> statusParameters = new List<object>(battleSubEvent["parameters"] as IList<object>);
										statusParameters.Add(new Dictionary<string, object> { { "type", TimelineParamType.StatusName.ToString() }, { "value", status is IDictionary ? (status as IDictionary)["effect"] : status } });
										battleSubEvents.Add(new Dictionary<string, object> { { "type", battleSubEvent["type"] }, { "date", battleSubEvent["date"] }, { "parameters", statusParameters } });
									}
								}
							}
						}
					}
				}
			}

			// DungeonResult holds the dungeon ID and, as its own sub events, one GetItem per
			// distinct ingredient followed by a single GetExp.
			if(acquisition != null) {
				IDictionary eventSubEvent = new Dictionary<string, object>();
				eventSubEvents.Add(eventSubEvent);

				eventSubEvent.Add("type", TimelineEventType.DungeonResult.ToString());
				eventSubEvent.Add("date", GetDateTimeNetString(timelineDate));
				eventParameters = new List<object>();
				eventSubEvent.Add("parameters", eventParameters);

				{
					IDictionary eventParameter = new Dictionary<string, object>();
					eventParameter.Add("type", TimelineParamType.DungeonName.ToString());
					eventParameter.Add("value", dungeonId);
					eventParameters.Add(eventParameter);
				}

				IList resultSubEvents = new List<object>();
				eventSubEvent.Add("subEvents", resultSubEvents);

				{
					// Identical ingredient IDs are merged into counts: [x, y, x] gives GetItem x
					// with Num 2 and GetItem y with Num 1, and empty IDs are skipped.
					Dictionary<string, int> ingredientDic = new Dictionary<string, int>();
					foreach(string ingredient in acquisition.IngredientItems) {
						if(!string.IsNullOrEmpty(ingredient)) {
							if(ingredientDic.ContainsKey(ingredient)) {
								ingredientDic[ingredient]++;
							} else {
								ingredientDic.Add(ingredient, 1);
							}
						}
					}
					foreach(KeyValuePair<string, int> pair in ingredientDic) {
						string ingredient = pair.Key;
						int ingredientCount = pair.Value;
						IDictionary resultSubEvent = new Dictionary<string, object>();
						resultSubEvents.Add(resultSubEvent);

						resultSubEvent.Add("type", TimelineEventType.GetItem.ToString());
						resultSubEvent.Add("date", GetDateTimeNetString(timelineDate));
						eventParameters = new List<object>();
						resultSubEvent.Add("parameters", eventParameters);

						{
							IDictionary eventParameter = new Dictionary<string, object>();
							eventParameter.Add("type", TimelineParamType.ItemName.ToString());
							eventParameter.Add("value", ingredient);
							eventParameters.Add(eventParameter);
						}

						{
							IDictionary eventParameter = new Dictionary<string, object>();
							eventParameter.Add("type", TimelineParamType.Num.ToString());
							eventParameter.Add("value", ingredientCount);
							eventParameters.Add(eventParameter);
						}
					}
				}

				{
					IDictionary resultSubEvent = new Dictionary<string, object>();
					resultSubEvents.Add(resultSubEvent);

					resultSubEvent.Add("type", TimelineEventType.GetExp.ToString());
					resultSubEvent.Add("date", GetDateTimeNetString(timelineDate));
					eventParameters = new List<object>();
					resultSubEvent.Add("parameters", eventParameters);

					{
						IDictionary eventParameter = new Dictionary<string, object>();
						eventParameter.Add("type", TimelineParamType.Num.ToString());
						// Num here is the amount of experience; GetEventDispString leaves GetExp
						// out of its plural handling for that reason.
						eventParameter.Add("value", acquisition.Exp);
						eventParameters.Add(eventParameter);
					}
				}
			}
		}

		/// <summary>
		/// Gives an event whose type reports HasSubEvents, but which arrived with none, a single
		/// blank TimelineData child, so that such events carry one sub event node. The blank child
		/// has no player ID or snapshot key, so the snapshot searches add nothing for it.
		/// </summary>
		private static void ConnectDummySubEvent(TimelineData tl) {
			if(tl != null) {
				if(tl.SubEventNum <= 0) {
					if(tl.EventType.HasSubEvents()) {
						TimelineData[] timelineData = new TimelineData[1];
						Debug.Assert(timelineData != null);
						timelineData[0] = new TimelineData();
						Debug.Assert(timelineData[0] != null);

						tl.SubEventNum = 1;
						tl.SubEvents = timelineData;
					}
				}
			}
		}

		/// <summary>
		/// Finds a node whose player and snapshot are not in TimelinePlayers, starting from
		/// ReceiveTimelines when parentTimeline is null, or from its sub events otherwise. Nodes
		/// are checked from the last index down, and the sub events of a complete node are searched
		/// before moving on to its earlier siblings; null means every node has its player.
		/// </summary>
		private static TimelineData SearchIncompleteTimeline(TimelineData parentTimeline) {
			if(parentTimeline == null) {
				TimelineContainer timelines = TimelineMng.GetInstance().ReceiveTimelines;
				int num = timelines.GetTimelineNum();
				for(int i = (num - 1); i >= 0; i--) {
					TimelineData tl = timelines.GetTimeline(i);
					if(PlayerMng.GetInstance().TimelinePlayers.SearchPlayerByPlayerID(tl.PlayerID, tl.SnapshotKey) == null) {
						return tl;
					} else {
						tl = SearchIncompleteTimeline(tl);
						if(tl != null) {
							return tl;
						}
					}
				}
			} else {
				int num = parentTimeline.SubEventNum;
				for(int i = (num - 1); i >= 0; i--) {
					Debug.Assert(parentTimeline.SubEvents != null);
					TimelineData tl = parentTimeline.SubEvents[i];
					if(PlayerMng.GetInstance().TimelinePlayers.SearchPlayerByPlayerID(tl.PlayerID, tl.SnapshotKey) == null) {
						return tl;
					} else {
						tl = SearchIncompleteTimeline(tl);
						if(tl != null) {
							return tl;
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Fills both collections in place, walking every root with SearchIncompleteSnapshotKeys,
		/// and returns the same key set it was given.
		/// </summary>
		private static HashSet<string> GetIncompleteSnapshotKeyList(List<TimelineData> timelineList, HashSet<string> keys, List<string> ids) {
			if(timelineList != null) {
				int length = timelineList.Count;
				for(int i = 0; i < length; i++) {
					TimelineData tl = timelineList[i];
					SearchIncompleteSnapshotKeys(tl, keys, ids);
				}
			}

			return keys;
		}

		/// <summary>
		/// A node without a snapshot key adds its player ID, if it has one, and stops there; its
		/// sub events are not visited. A node with a key adds that key when PlayerMng does not hold
		/// it, then recurses into every sub event. The key set removes repeated keys, but the ID
		/// list keeps repeated IDs.
		/// </summary>
		private static void SearchIncompleteSnapshotKeys(TimelineData tl, HashSet<string> keys, List<string> ids) {
			if(tl == null) {
				return;
			}

			if(string.IsNullOrEmpty(tl.SnapshotKey)) {
				if(!string.IsNullOrEmpty(tl.PlayerID)) {
					ids.Add(tl.PlayerID);
				}
			} else {
				if(!PlayerMng.GetInstance().HasSnapshotKey(tl.SnapshotKey)) {
					keys.Add(tl.SnapshotKey);
				}

				if(tl.SubEvents != null) {
					for(int i = 0; i < tl.SubEvents.Length; i++) {
						TimelineData subTl = tl.SubEvents[i];
						SearchIncompleteSnapshotKeys(subTl, keys, ids);
					}
				}
			}
		}
	}
}
