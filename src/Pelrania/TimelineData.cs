/*
 * Keeps an ordered list of timeline entries. Each entry holds a key, player ID, event type, date,
 * a counted array of typed parameters and a counted array of nested sub-entries. TimelineContainer
 * owns the list: it appends entries or, when overwrite is asked for, copies a new entry into the
 * existing one with the same key through TimelineData.CopyFrom. Teardown runs top-down: the
 * container's PreDestroy calls PreDestroy on each entry, and each entry then clears its parameters
 * and sub-entries; after that the container's list is null. ParamNum and SubEventNum are kept
 * apart from the array lengths, and the copy, search and teardown loops are bounded by those
 * counts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Debug = solritor.Debug;

namespace Pelrania
{
	public class TimelineContainer : IEnumerable<TimelineData>
	{
		public TimelineContainer()
		{
			Init();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
		
		public void PreDestroy()
		{
			Term();

			return;
		}

		private void Init()
		{
			this.timelineList_ = new List<Pelrania.TimelineData>();
			Debug.Assert(this.timelineList_ != null);

			// A negative value means no cap, so IsTimelineMax stays false until SetMaxTimeline
			// gives a value of zero or more.
			this.maxTimeline_ = -1;

			return;
		}
		
		private void Term()
		{
			DeleteTimelineAll();
			this.timelineList_ = null;

			return;
		}

		public void DeleteTimelineAll()
		{
            // Each pass takes the front element and calls PreDestroy on it if it is not null,
            // which also clears its parameters and sub-entries; null slots are simply removed.
            while (this.timelineList_.Count > 0)
            {
                if (this.timelineList_[0] != null)
                {
                    this.timelineList_[0].PreDestroy();
                    this.timelineList_[0] = null;
                }
                this.timelineList_.RemoveAt(0);
            }

			Debug.Assert(this.timelineList_.Count <= 0);

			return;
		}

		/// <summary>
		/// With isOverwrite, the contents of timeline are copied into the entry that has an equal
		/// Key, so that entry keeps its position and the passed object is not stored. With no
		/// match, or without the flag, timeline is appended, so duplicate keys can build up. The
		/// maxTimeline_ cap is not checked here.
		/// </summary>
		public void AddTimeline(TimelineData timeline, bool isOverwrite = false)
		{
            if (isOverwrite)
            {
                int tmpIndex = this.timelineList_.FindIndex(tl => tl.Key == timeline.Key);
                if (tmpIndex >= 0)
                {
                    this.timelineList_[tmpIndex].CopyFrom(timeline);
                }
                else
                {
                    this.timelineList_.Add(timeline);
                }
            }
            else
            {
                this.timelineList_.Add(timeline);
            }

			return;
		}

		/// <summary>
		/// Removes the first element that equals timeline, which here means by reference, and does
		/// not call PreDestroy on it; DeleteTimelineAt below does the same by index and ignores an
		/// out-of-range index.
		/// </summary>
		public void DeleteTimeline(TimelineData timeline)
		{
			this.timelineList_.Remove(timeline);

			return;
		}

        public void DeleteTimelineAt(int index)
        {
            if (index >= 0 && index < this.timelineList_.Count)
            {
                this.timelineList_.RemoveAt(index);
            }

            return;
        }

		public int GetTimelineNum()
		{
			return this.timelineList_.Count;
		}

		public void SetMaxTimeline(int maxTimeline)
		{
            this.maxTimeline_ = maxTimeline;

			return;
		}

		public int GetMaxTimeline()
		{
			return this.maxTimeline_;
		}

		public bool IsTimelineMax()
		{
            // With a cap of 10, a count of 10 gives true and a count of 9 gives false. A cap of 0
            // gives true even when the list is empty, and -1 always gives false.
            return this.maxTimeline_ >= 0 && this.timelineList_.Count >= this.maxTimeline_;
		}

		public TimelineData GetTimeline(int index)
		{
			Debug.Assert(index >= 0 && index < this.timelineList_.Count);
            
			return this.timelineList_[index];
		}

		/// <summary>
		/// Returns the live list, so changes made through it skip AddTimeline's key matching.
		/// </summary>
		public List<TimelineData> GetTimelineList()
		{
			return this.timelineList_;
		}
        
        public IEnumerator<TimelineData> GetEnumerator()
        {
			return this.timelineList_.GetEnumerator();
        }

        /// <summary>
        /// Returns the first entry whose Key equals key by string comparison, or null when none
        /// matches; a null key matches entries whose Key is null.
        /// </summary>
        public TimelineData SearchTimelineByKey(string key)
        {
            int tmpIndex = this.timelineList_.FindIndex(tl => tl.Key == key);
            if (tmpIndex >= 0)
            {
                return this.timelineList_[tmpIndex];
            }

            return null;
        }

		private List<TimelineData> timelineList_;
		private int maxTimeline_;
	}

	public class TimelineData
	{
		public const int LEVEL_MAX = 3;

		public string PlayerID
		{
			get
			{
				return this.playerID_;
			}
			set
			{
				this.playerID_ = value;

				return;
			}
		}

        public string Key
        {
            get
            {
                return this.key_;
            }
            set
            {
                this.key_ = value;

                return;
            }
        }

		public TimelineEventType EventType
		{
			get
			{
				return this.eventType_.GetValueOrDefault();
			}
			set
			{
				this.eventType_ = value;

				return;
			}
		}

		public DateTime Date
		{
			get
			{
				return this.date_;
			}
			set
			{
				this.date_ = value;

				return;
			}
		}

		public string SnapshotKey { get; set; }

		public int ParamNum
		{
			get
			{
				return this.paramNum_;
			}
			set
			{
				this.paramNum_ = value;

				return;
			}
		}

		public TimelineParam[] Params
		{
			get
			{
				return this.params_;
			}
			set
			{
				this.params_ = value;

				return;
			}
		}

		/// <summary>
		/// Looks only at the first ParamNum slots and stops at the array's end, so with ParamNum 5
		/// and an array of 3, only indexes 0 to 2 are checked. Null slots are skipped and the first
		/// match is returned.
		/// </summary>
		public TimelineParam SearchParam(TimelineParamType paramType)
		{
			if (this.params_ != null)
			{
				for (int i = 0; i < this.paramNum_; i++)
				{
					if (i >= this.params_.Length)
					{
						break;
					}

					if (this.params_[i] != null && this.params_[i].ParamType == paramType)
					{
						return this.params_[i];
					}
				}
			}

			return null;
		}

		public int SubEventNum
		{
			get
			{
				return this.subEventNum_;
			}
			set
			{
				this.subEventNum_ = value;

				return;
			}
		}

		public TimelineData[] SubEvents
		{
			get
			{
				return this.subEvents_;
			}
			set
			{
				this.subEvents_ = value;

				return;
			}
		}

		public TimelineData()
		{
			Init();
			
			return;
		}

		/// <summary>
		/// Makes a deep copy: params_ and subEvents_ become new arrays sized by the source's counts
		/// rather than its array lengths. Each slot gets a fresh object filled by CopyFrom, and
		/// sub-entries recurse. tlData and every source slot below the counts have to be non-null.
		/// Key and SnapshotKey keep the same string references.
		/// </summary>
		public void CopyFrom(TimelineData tlData)
		{
			if (tlData.playerID_ != null)
			{
				this.playerID_ = string.Copy(tlData.playerID_);
			}
			else
			{
				this.playerID_ = null;
			}
			this.key_ = tlData.key_;
	     	this.eventType_ = tlData.eventType_;
			this.date_ = tlData.date_;
            SnapshotKey = tlData.SnapshotKey;
			this.paramNum_ = tlData.paramNum_;
			if (tlData.params_ != null)
			{
				this.params_ = new TimelineParam[tlData.paramNum_];
				Debug.Assert(this.params_ != null);
				
				for (int i = 0; i < tlData.paramNum_; i++)
				{
					this.params_[i] = new TimelineParam();
					Debug.Assert(this.params_[i] != null);
					// The parameter copy shares the stored value object, so a mutable ValueObject
					// is shared between the two entries.
					this.params_[i].CopyFrom(tlData.params_[i]);
				}
			}
			else
			{
				this.params_ = null;
			}
			this.subEventNum_ = tlData.subEventNum_;
			if (tlData.subEvents_ != null)
			{
				this.subEvents_ = new TimelineData[tlData.subEventNum_];
				Debug.Assert(this.subEvents_ != null);
				
				for (int i = 0; i < tlData.subEventNum_; i++)
				{
					this.subEvents_[i] = new TimelineData();
					Debug.Assert(this.subEvents_[i] != null);
					this.subEvents_[i].CopyFrom(tlData.subEvents_[i]);
				}
			}
			else
			{
				this.subEvents_ = null;
			}

			return;
		}

		public void PreDestroy()
		{
			Term();

			return;
		}

		private void Init()
		{
			this.playerID_ = null;
			this.key_ = null;
			this.eventType_ = Pelrania.TimelineEventType.None;
			// Zero ticks, the same as DateTime.MinValue.
			this.date_ = new DateTime(0);
			this.paramNum_ = 0;
			this.params_ = null;
			this.subEventNum_ = 0;
			this.subEvents_ = null;
            
			return;
		}
		
		/// <summary>
		/// Walks each array backwards from its count minus one, so the count must not be larger
		/// than the array length.
		/// </summary>
		private void Term()
		{
			if (this.params_ != null)
			{
				for (int i = this.paramNum_ - 1; i >= 0; i--)
				{
					if (this.params_[i] != null)
					{
						this.params_[i].PreDestroy();
						this.params_[i] = null;
					}
				}
				this.params_ = null;
			}
			if (this.subEvents_ != null)
			{
				for (int i = this.subEventNum_ - 1; i >= 0; i--)
				{
					if (this.subEvents_[i] != null)
					{
						this.subEvents_[i].PreDestroy();
						this.subEvents_[i] = null;
					}
				}
				this.subEvents_ = null;
			}

			return;
		}

		private string playerID_;
        private string key_;
		private TimelineEventType? eventType_;
		private DateTime date_;
		private int paramNum_;
		private TimelineParam[] params_;
		private int subEventNum_;
		private TimelineData[] subEvents_;
	}

	public class TimelineParam
	{
		public TimelineParamType ParamType
		{
			get
			{
				return this.paramType_;
			}
			set
			{
				this.paramType_ = value;

				return;
			}
		}

		public string Value
		{
			get
			{
				// The stored object is turned into text with ToString, so a parameter built with
				// the int constructor reads back as its number as text; ValueObject gives the raw
				// object.
				return this.value_ != null ? this.value_.ToString() : null;
			}
			set
			{
				this.value_ = value;

				return;
			}
		}

		public object ValueObject
		{
			get
			{
				return this.value_;
			}
			set
			{
				this.value_ = value;

				return;
			}
		}

		public TimelineParam()
		{
			Init();

			return;
		}
        
        public TimelineParam(TimelineParamType type, string value)
        {
            Init();

            this.paramType_ = type;
            this.value_ = value;

            return;
        }

        public TimelineParam(TimelineParamType type, int value)
        {
            Init();

            this.paramType_ = type;
            this.value_ = value;

            return;
        }

		public void CopyFrom(TimelineParam tlParam)
		{
			this.paramType_ = tlParam.paramType_;
			this.value_ = tlParam.value_;

			return;
		}

        public void PreDestroy()
        {
            Term();

            return;
        }
		
		private void Init()
		{
            // A fresh parameter starts as TownName with a null value until a constructor or
            // CopyFrom sets it.
            this.paramType_ = TimelineParamType.TownName;
			this.value_ = null;

			return;
		}
		
		private void Term()
		{
            this.value_ = null;

			return;
		}

		private TimelineParamType paramType_;
		private object value_;
	}
}
