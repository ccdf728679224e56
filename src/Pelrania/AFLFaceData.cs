/*
 * Holds one face-and-body parameter set as plain integers plus a list of accessory types, with
 * value-style copying and comparison. The constructor runs Init, which zeroes every field and
 * creates an empty list. CopyFrom, which Clone uses, copies each scalar and refills the target's
 * existing list, so the two objects keep separate lists. IsParamEqual compares all scalars, then
 * the accessory lists element by element in order.
 */
using System;
using System.Collections.Generic;

namespace Pelrania
{
	public class AFLFaceData
	{
		private int facelineType_;
		private int hairType_;
		private int eyebrowType_;
		private int eyeType_;
		private int noseType_;
		private int mouthType_;
		private int facelineColor_;
		private int hairColor_;
		private int eyebrowX_;
		private int eyebrowY_;
		private int eyebrowRotate_;
		private int eyebrowScale_;
		private int eyeX_;
		private int eyeY_;
		private int eyeRotate_;
		private int eyeScale_;
		private int noseY_;
		private int noseScale_;
		private int mouthY_;
		private int mouthScale_;
		private int bodyHeight_;
		private int bodyBuild_;
		/// <summary>
		/// The setter stores the caller's list itself, so later changes to that list show through
		/// this object, and a later CopyFrom clears and refills that same list.
		/// </summary>
		private List<int> accessoryTypes_;

		public int FacelineType
		{
			get { return facelineType_; }
			set { facelineType_ = value; }
		}

		public int HairType
		{
			get { return hairType_; }
			set { hairType_ = value; }
		}

		public int EyebrowType
		{
			get { return eyebrowType_; }
			set { eyebrowType_ = value; }
		}

		public int EyeType
		{
			get { return eyeType_; }
			set { eyeType_ = value; }
		}

		public int NoseType
		{
			get { return noseType_; }
			set { noseType_ = value; }
		}

		public int MouthType
		{
			get { return mouthType_; }
			set { mouthType_ = value; }
		}

		public int FacelineColor
		{
			get { return facelineColor_; }
			set { facelineColor_ = value; }
		}
		
		public int HairColor
		{
			get { return hairColor_; }
			set { hairColor_ = value; }
		}
		
		public int EyebrowX
		{
			get { return eyebrowX_; }
			set { eyebrowX_ = value; }
		}

		public int EyebrowY
		{
			get { return eyebrowY_; }
			set { eyebrowY_ = value; }
		}

		public int EyebrowRotate
		{
			get { return eyebrowRotate_; }
			set { eyebrowRotate_ = value; }
		}

		public int EyebrowScale
		{
			get { return eyebrowScale_; }
			set { eyebrowScale_ = value; }
		}
		
		public int EyeX
		{
			get { return eyeX_; }
			set { eyeX_ = value; }
		}

		public int EyeY
		{
			get { return eyeY_; }
			set { eyeY_ = value; }
		}

		public int EyeRotate
		{
			get { return eyeRotate_; }
			set { eyeRotate_ = value; }
		}

		public int EyeScale
		{
			get { return eyeScale_; }
			set { eyeScale_ = value; }
		}

		public int NoseY
		{
			get { return noseY_; }
			set { noseY_ = value; }
		}

		public int NoseScale
		{
			get { return noseScale_; }
			set { noseScale_ = value; }
		}
		
		public int MouthY
		{
			get { return mouthY_; }
			set { mouthY_ = value; }
		}

		public int MouthScale
		{
			get { return mouthScale_; }
			set { mouthScale_ = value; }
		}

		public int BodyHeight
		{
			get { return bodyHeight_; }
			set { bodyHeight_ = value; }
		}

		public int BodyBuild
		{
			get { return bodyBuild_; }
			set { bodyBuild_ = value; }
		}

		public List<int> AccessoryTypes
		{
			get { return accessoryTypes_; }
			set { accessoryTypes_ = value; }
		}

		/// <summary>
		/// コンストラクタです。
		/// </summary>
		public AFLFaceData()
		{
			Init();
		}

		/// <summary>
		/// The new instance gets its own list from Init, so later accessory changes on either
		/// object do not reach the other.
		/// </summary>
		public AFLFaceData Clone()
		{
			AFLFaceData clone = new AFLFaceData();
			solritor.Debug.Assert(clone != null);
			clone.CopyFrom(this);
			return clone;
		}

		/// <summary>
		/// Reads the source's fields directly, not through its properties; the source must be
		/// non-null, which only the assertion checks.
		/// </summary>
		public void CopyFrom(AFLFaceData faceData)
		{
			solritor.Debug.Assert(faceData != null);

			facelineType_ = faceData.facelineType_;
			hairType_ = faceData.hairType_;
			eyebrowType_ = faceData.eyebrowType_;
			eyeType_ = faceData.eyeType_;
			noseType_ = faceData.noseType_;
			mouthType_ = faceData.mouthType_;
			facelineColor_ = faceData.facelineColor_;
			hairColor_ = faceData.hairColor_;
			eyebrowScale_ = faceData.eyebrowScale_;
			eyebrowRotate_ = faceData.eyebrowRotate_;
			eyebrowX_ = faceData.eyebrowX_;
			eyebrowY_ = faceData.eyebrowY_;
			eyeScale_ = faceData.eyeScale_;
			eyeRotate_ = faceData.eyeRotate_;
			eyeX_ = faceData.eyeX_;
			eyeY_ = faceData.eyeY_;
			noseScale_ = faceData.noseScale_;
			noseY_ = faceData.noseY_;
			mouthScale_ = faceData.mouthScale_;
			mouthY_ = faceData.mouthY_;
			bodyHeight_ = faceData.bodyHeight_;
			bodyBuild_ = faceData.bodyBuild_;
			// Clearing and appending keeps the same list object, so references to AccessoryTypes
			// taken earlier see the new contents.
			accessoryTypes_.Clear();
			accessoryTypes_.AddRange(faceData.accessoryTypes_);
		}

		/// <summary>
		/// Returns false for null and true for the same reference without reading any field;
		/// otherwise the first differing scalar ends the check.
		/// </summary>
		public bool IsParamEqual(AFLFaceData faceData)
		{
			if (faceData == null) return false;
			if (faceData == this) return true;

			if (faceData.facelineType_ != facelineType_) return false;
			if (faceData.hairType_ != hairType_) return false;
			if (faceData.eyebrowType_ != eyebrowType_) return false;
			if (faceData.eyeType_ != eyeType_) return false;
			if (faceData.noseType_ != noseType_) return false;
			if (faceData.mouthType_ != mouthType_) return false;
			if (faceData.facelineColor_ != facelineColor_) return false;
			if (faceData.hairColor_ != hairColor_) return false;
			if (faceData.eyebrowScale_ != eyebrowScale_) return false;
			if (faceData.eyebrowRotate_ != eyebrowRotate_) return false;
			if (faceData.eyebrowX_ != eyebrowX_) return false;
			if (faceData.eyebrowY_ != eyebrowY_) return false;
			if (faceData.eyeScale_ != eyeScale_) return false;
			if (faceData.eyeRotate_ != eyeRotate_) return false;
			if (faceData.eyeX_ != eyeX_) return false;
			if (faceData.eyeY_ != eyeY_) return false;
			if (faceData.noseScale_ != noseScale_) return false;
			if (faceData.noseY_ != noseY_) return false;
			if (faceData.mouthScale_ != mouthScale_) return false;
			if (faceData.mouthY_ != mouthY_) return false;
			if (faceData.bodyHeight_ != bodyHeight_) return false;
			if (faceData.bodyBuild_ != bodyBuild_) return false;

			// Matching counts keep the index in range for both lists in the loop; order matters,
			// so accessory lists [1, 2] and [2, 1] compare unequal.
			if (faceData.accessoryTypes_.Count != accessoryTypes_.Count) return false;
			for (int i = 0; i < faceData.accessoryTypes_.Count; ++i)
			{
				if (faceData.accessoryTypes_[i] != accessoryTypes_[i]) return false;
			}
			return true;
		}

		/// <summary>
		/// 初期化処理を行います。
		/// </summary>
		private void Init()
		{
			facelineType_ = 0;
			hairType_ = 0;
			eyeType_ = 0;
			eyebrowType_ = 0;
			noseType_ = 0;
			mouthType_ = 0;
			facelineColor_ = 0;
			hairColor_ = 0;
			eyebrowX_ = 0;
			eyebrowY_ = 0;
			eyebrowRotate_ = 0;
			eyebrowScale_ = 0;
			eyeX_ = 0;
			eyeY_ = 0;
			eyeRotate_ = 0;
			eyeScale_ = 0;
			noseY_ = 0;
			noseScale_ = 0;
			mouthY_ = 0;
			mouthScale_ = 0;
			bodyHeight_ = 0;
			bodyBuild_ = 0;
			// A fresh list here gives each instance its own empty accessory list.
			accessoryTypes_ = new List<int>();
		}

		/// <summary>
		/// 終了処理を行います。
		/// </summary>
		private void Term()
		{ }
	}
}
