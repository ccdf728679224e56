/*
 * Dresses a layered sprite character with equipment prefabs loaded from the avatar_prefabs asset
 * folder. Construction finds the parent's "root" node and its z step per priority. Each body
 * prefab is then split into named pieces that are re-parented onto the matching bones at a
 * per-part depth, while each hand item's first child is placed beside the root and tracked on its
 * own. Update must be called each frame so the hand items follow their attach nodes, switching to
 * the other side's node and depth whenever the parent root is mirrored on x. Visibility, alpha and
 * PreDestroy all act on the same placed pieces.
 */
using System;
using System.Collections.Generic;
using System.Text;

using UnityEngine;
using solritor;
using Debug = UnityEngine.Debug;

namespace Pelrania
{
	/// <summary>
	/// Holds one character's equipment objects and the references needed to keep the hand items in
	/// place after construction.
	/// </summary>
	public class AvatarEquipmentPrefab
	{
		/// <summary>
		/// String-valued constants naming bone paths relative to the sprite's "root", used with
		/// Transform.Find; the table above pairs each bone with the body-prefab child placed on it
		/// and its g_partsOfs index.
		/// </summary>
		public sealed class BodyParts
		{
			//		Node		|	Data
			//	======================================================================
			//	Chest				[0]	
			//	Waist				[waist]	< 1
			//	Cloak Attach		[cloak]	< 2
			//	L Hand_001			[L_hand_01]	<	3
			//	L Hand_002			[L_hand_02]	<	5
			//	L Hand_003			------
			//	L Shield Attach	------
			//	L Weapon Attach	------
			//	R Hand_001			[R_hand_01]	<	4
			//	R Hand_002			[R_hand_02]	<	6
			//	R Hand_003			------
			//	R Shield Attach	------
			//	R Weapon Attach	------
			//	L Leg_001			[L_leg_01]	<	7
			//	L Leg_002			[L_leg_02]	<	9
			//	R Leg_001			[R_leg_01]	<	8
			//	R Leg_002			[R_leg_02]	<	10
			public static readonly BodyParts Chest = new BodyParts("chest");
			/// <summary>
			/// Paths are nested, so Find walks down the hierarchy, e.g. the waist lives under chest
			/// and both legs under waist.
			/// </summary>
			public static readonly BodyParts Waist = new BodyParts("chest/waist");
			public static readonly BodyParts CloakAttach = new BodyParts("chest/cloak_attach");

			/// <summary>
			/// The hand chains end in shield and weapon attach nodes that receive no body piece;
			/// only the hand items are aligned to them.
			/// </summary>
			public static readonly BodyParts LeftHand1= new BodyParts("chest/L_hand_001");
			public static readonly BodyParts LeftHand2 = new BodyParts("chest/L_hand_001/L_hand_002");
			public static readonly BodyParts LeftHand3 = new BodyParts("chest/L_hand_001/L_hand_002/L_hand_003");
			public static readonly BodyParts LeftShieldAttach = new BodyParts("chest/L_hand_001/L_hand_002/L_shield_attach");
			public static readonly BodyParts LeftWeaponAttach = new BodyParts("chest/L_hand_001/L_hand_002/L_hand_003/L_weapon_attach");
			public static readonly BodyParts RightHand1 = new BodyParts("chest/R_hand_001");
			public static readonly BodyParts RightHand2 = new BodyParts("chest/R_hand_001/R_hand_002");
			public static readonly BodyParts RightHand3 = new BodyParts("chest/R_hand_001/R_hand_002/R_hand_003");
			public static readonly BodyParts RightShieldAttach = new BodyParts("chest/R_hand_001/R_hand_002/R_shield_attach");
			public static readonly BodyParts RightWeaponAttach = new BodyParts("chest/R_hand_001/R_hand_002/R_hand_003/R_weapon_attach");

			public static readonly BodyParts LeftLeg1 = new BodyParts("chest/waist/L_leg_001");
			public static readonly BodyParts LeftLeg2 = new BodyParts("chest/waist/L_leg_001/L_leg_002");
			public static readonly BodyParts RightLeg1 = new BodyParts("chest/waist/R_leg_001");
			public static readonly BodyParts RightLeg2 = new BodyParts("chest/waist/R_leg_001/R_leg_002");

			private readonly string name;
			private BodyParts(string s){
				name = s;
			}
			/// <summary>
			/// The implicit conversion lets a BodyParts value be passed straight to Transform.Find.
			/// </summary>
			public static implicit operator string(BodyParts part){
				return part.name;
			}
		}
		
		/// <summary>
		/// Indexes g_partsOfs, so the order here must match that table's order; NUM equals the
		/// entry count, 15.
		/// </summary>
		public enum PARTS_TYPE {
			CHEST			= 0,
			WAIST			= 1,
			CLOAK			= 2,		// "cloak_attach"
			UPARM_L		= 3,
			UPARM_R		= 4,
			FRARM_L		= 5,
			FRARM_R		= 6,
			THIGH_L		= 7,
			THIGH_R		= 8,
			LEG_L		= 9,
			LEG_R		= 10,
			WEAPON_L		= 11,	// "L_weapon_attach"
			WEAPON_R		= 12,	// "R_weapon_attach"
			SHIELD_L		= 13,	// "L_shield_attach"
			SHIELD_R		= 14,	// "R_shield_attach"
			NUM,
		};

		private const int PARTS_NUM = 15;
		/// <summary>
		/// Z step per priority unit, used when the parent is a plain GameObject and so has no
		/// sprite to supply its own.
		/// </summary>
		private const float INTV_PER_PRIO = -0.002f;

		private static string EquipmentPrefabDirectory = "avatar_prefabs";
		/// <summary>
		/// Depth factors per part, multiplied by intervalPerPrio_; with the default step -0.002,
		/// the chest (5.5) ends up at root z - 0.011 and the cloak (-9.5) at root z + 0.019.
		/// </summary>
		private static float[] g_partsOfs = new float[] {
			 5.5f,	// 胴
			 4.5f,	// 腰
			-9.5f,	// クローク
			 6.5f,	// 左肩
			-6.5f,	// 右肩
			 9.5f,	// 左腕
			-2.5f,	// 右腕
			 2.4f,	// 左腿
			-0.7f,	// 右腿
			 2.5f,	// 左ふくらはぎ
			-0.6f,	// 右ふくらはぎ
			 7.5f,	// 左武器
			-2.4f,	// 右武器
			10.5f,	// 左盾
			-2.4f,	// 右盾
		};
		
		/// <summary>
		/// Parent of the sprite's "root"; hand items are parented here and their positions are
		/// computed in its space.
		/// </summary>
		private Transform parentRootTransform_;
		private Transform spriteRootTransform_;

		/// <summary>
		/// Index 0 is the attach node used in normal facing and index 1 the one used when the
		/// parent root's x scale is negative.
		/// </summary>
		private Transform[] rightHandRef_ = new Transform[2];
		private Transform[] leftHandRef_ = new Transform[2];
		/// <summary>
		/// Z offsets already multiplied by intervalPerPrio_, indexed the same way as the
		/// attach-node arrays.
		/// </summary>
		private float[] rightHandOfs_ = new float[2];
		private float[] leftHandOfs_ = new float[2];
		private Transform rightHand_;
		private Transform leftHand_;
		/// <summary>
		/// Every body piece moved onto a bone, so visibility, alpha and destruction can reach them
		/// after the prefab instance is gone.
		/// </summary>
		private List<GameObject> bodyParts_ = new List<GameObject>();

		private int layer_;
		private bool isDisp_;
		/// <summary>
		/// Only its z is read, as the depth base for the hand items.
		/// </summary>
		private Vector3 weaponBasePos_;
		private float intervalPerPrio_;
		private float alpha_;
		private GameObject parentObj_;

		public AvatarEquipmentPrefab( PlayerData player, solritor.Sprite parentSpr )
		{
			Init( player, parentSpr, null, null );
		}

		public AvatarEquipmentPrefab( PlayerData player, solritor.Sprite parentSpr, AvatarEquipmentPrefab shareEquip )
		{
			Init( player, parentSpr, shareEquip, null);
		}

		public AvatarEquipmentPrefab( PlayerData player, solritor.Sprite parentSpr, solritor.Sprite shareSpr )
		{
			Init( player, parentSpr, null, shareSpr);
		}

		/// <summary>
		/// parentObj_ must be set before Init, because CreateParts reads it to find the root when
		/// no sprite is given.
		/// </summary>
		public AvatarEquipmentPrefab( PlayerData player, GameObject parentObj )
		{
			parentObj_ = parentObj;
			Init( player, null, null, null );
		}

		public AvatarEquipmentPrefab( PlayerData player, GameObject parentObj, AvatarEquipmentPrefab shareEquip )
		{
			parentObj_ = parentObj;
			Init( player, null, shareEquip, null);
		}

		public AvatarEquipmentPrefab( PlayerData player, GameObject parentObj, solritor.Sprite shareSpr )
		{
			parentObj_ = parentObj;
			Init( player, null, null, shareSpr);
		}

		public void PreDestroy()
		{
			Term();
		}

		/// <summary>
		/// Has to run every frame, since the hand items are not children of the bones and would
		/// otherwise stay where they were last placed.
		/// </summary>
		public void Update()
		{
			//-- 表示状態設定
			SetupPartsDisp();
		}

		public void SetDisp( bool isDisp )
		{
			SetDisp( isDisp, false );
		}
		/// <summary>
		/// Objects are toggled only when the value changes; a new instance starts visible, so
		/// SetDisp(true) on it does nothing.
		/// </summary>
		public void SetDisp( bool isDisp, bool isImmediately )
		{
			if( isDisp_ != isDisp ){
				bodyParts_.ForEach( x => {
					x.SetActive( isDisp );
				});
				if( leftHand_ )  leftHand_.gameObject.SetActive( isDisp );
				if( rightHand_ ) rightHand_.gameObject.SetActive( isDisp );
			}
			isDisp_ = isDisp;
		}

		public void SetDispOffset( Vector3 dispOfs )
		{
		}

		public void SetWeaponBasePos( Vector3 basePos )
		{
			weaponBasePos_ = basePos;
		}

		/// <summary>
		/// Alpha starts at 1, so a first call with 1 returns early without touching the parts.
		/// </summary>
		public void SetAlpha( float alpha )
		{
			if( alpha_ == alpha ) return;
			alpha_ = alpha;

			bodyParts_.ForEach( x => {
				solritor.Util.SetSpriteAlphaImpl (x, alpha_);
			});
			if( leftHand_ )  solritor.Util.SetSpriteAlphaImpl (leftHand_, alpha_);
			if( rightHand_ ) solritor.Util.SetSpriteAlphaImpl (rightHand_, alpha_);
		}

		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name='player'>Player.</param>
		/// <param name='parentSpr'>Parent sprite prefab.</param>
		/// <param name='shareEquip'>Share equip prefab.</param>
		/// <param name='shareSpr'>Share sprite prefab.</param>
		private void Init( PlayerData player, solritor.Sprite parentSpr, AvatarEquipmentPrefab shareEquip, solritor.Sprite shareSpr )
		{
			//-- Variable initialize
			isDisp_ = true;
			// Reset before CreateParts, which overwrites intervalPerPrio_ with the sprite's value
			// or the default.
			weaponBasePos_ = Vector3.zero;
			intervalPerPrio_ = 0.0f;
			alpha_ = 1.0f;

			//-- Build parts.
			CreateParts( player, parentSpr );
		}

		private void Term()
		{
			DestroyParts();
		}

		/// <summary>
		/// Looks only at direct children named "root"; returns null when there is none.
		/// </summary>
		private static GameObject FindRootObject( GameObject obj )
		{
			Transform t = obj.transform.Find("root");
			return t != null ? t.gameObject : null;
		}

		/// <summary>
		/// パーツのインスタンス化
		/// </summary>
		/// <param name='player'>プレイヤー情報</param>
		/// <param name='parentSpr'>親Sprite</param>
		private void CreateParts( PlayerData player, solritor.Sprite parentSpr )
		{
			//-- 親の情報取得
			layer_ = 0;
			spriteRootTransform_ = null;
			parentRootTransform_ = null;

			// A sprite takes precedence over parentObj_; if no root is found, both transforms stay
			// null and the layer stays 0.
			if( parentSpr != null || parentObj_ != null ){
				GameObject objParent = parentSpr != null ? parentSpr.FindGameObject("root") : FindRootObject( parentObj_ );
				if( objParent != null ){
					// parentが抜けているので注意。スプライトの親を一つ上げる
					spriteRootTransform_ = objParent.transform;
					// The hand items go to this parent rather than to root itself, so they sit
					// beside the animated bone hierarchy.
					parentRootTransform_ = spriteRootTransform_.parent;
					layer_ = objParent.layer;
				}
			}
			if( parentSpr != null ){
				intervalPerPrio_ = parentSpr.GetPosZIntervalPerPriority();
			} else {
				intervalPerPrio_ = INTV_PER_PRIO;
			}
			
			//-- 装備品インスタンス化
			InstantiateEquips( spriteRootTransform_, player );
		}

		/// <summary>
		/// 各部位に装備品1つずつのインスタンス化
		/// </summary>
		/// <param name='root'>親のスプライトのルート</param>
		/// <param name='player'>プレイヤー情報</param>
		private void InstantiateEquips( Transform root, PlayerData player )
		{
			// Empty names mean "nothing in this slot", and the Instantiate methods skip them; a
			// missing or null slot keeps these defaults, with hands treated as weapons.
			string bodyRes = string.Empty;
			string leftHandRes = string.Empty;
			string rightHandRes = string.Empty;
			bool leftHandisWeapon = true;
			bool rightHandisWeapon = true;

			bool leftHandTwoHanded = false;
			bool rightHandTwoHanded = false;
			if( player != null ){
				//-- 装備品の情報を決める
				if( player.Equips.ContainsKey(PlayerEquipSlot.Body) && player.Equips[PlayerEquipSlot.Body] != null)
					{
						bodyRes = player.Equips[PlayerEquipSlot.Body].ResourceName;
					}
				if( player.Equips.ContainsKey(PlayerEquipSlot.LeftHand) && player.Equips[PlayerEquipSlot.LeftHand] != null)
					{
						leftHandRes = player.Equips[PlayerEquipSlot.LeftHand].ResourceName;
						leftHandisWeapon = player.Equips[PlayerEquipSlot.LeftHand].IsWeapon();
						leftHandTwoHanded = player.Equips[PlayerEquipSlot.LeftHand].TwoHanded;
					}
				if( player.Equips.ContainsKey(PlayerEquipSlot.RightHand) && player.Equips[PlayerEquipSlot.RightHand] != null)
					{
						rightHandRes = player.Equips[PlayerEquipSlot.RightHand].ResourceName;
						rightHandisWeapon = player.Equips[PlayerEquipSlot.RightHand].IsWeapon();
						rightHandTwoHanded = player.Equips[PlayerEquipSlot.RightHand].TwoHanded;
					}
			} else {
				// プレイヤーデータ無しなら戦士を基準にする
				bodyRes = PlayerDataHelper.GetInitialEquipmentIDByJob( PlayerJob.Warrior, PlayerEquipSlot.Body );
				leftHandRes = PlayerDataHelper.GetInitialEquipmentIDByJob( PlayerJob.Warrior, PlayerEquipSlot.LeftHand );
				rightHandRes = PlayerDataHelper.GetInitialEquipmentIDByJob( PlayerJob.Warrior, PlayerEquipSlot.RightHand );
				leftHandisWeapon = DataLoader.GetData<EquipmentItemData>( leftHandRes ).IsWeapon();
				rightHandisWeapon = DataLoader.GetData<EquipmentItemData>( rightHandRes ).IsWeapon();
				leftHandTwoHanded = DataLoader.GetData<EquipmentItemData>( leftHandRes ).TwoHanded;
				rightHandTwoHanded = DataLoader.GetData<EquipmentItemData>( rightHandRes ).TwoHanded;
			}

			//-- インスタンス化
			InstantiateBodyEquip( root, bodyRes );
			InstantiateLeftHandEquip( root, leftHandRes, leftHandisWeapon );
			InstantiateRightHandEquip( root, rightHandRes, rightHandisWeapon );
			// Runs after InstantiateLeftHandEquip has filled both slots, so slot 1 is overwritten
			// with the left-side node and depth and the item stays on its own side when mirrored.
			if( leftHandTwoHanded ){
				leftHandRef_[1] = leftHandRef_[0];
				leftHandOfs_[1] = leftHandOfs_[0];
			}
			if( rightHandTwoHanded ){
				// A two-handed right item likewise keeps its own-side attach point and depth for
				// both facings, so it does not jump between hands when the character is mirrored.
				rightHandRef_[1] = rightHandRef_[0];
				rightHandOfs_[1] = rightHandOfs_[0];
			}
		}

		private void InstantiateBodyEquip( Transform root, string bodyRes )
		{
			if( bodyRes == string.Empty ) return;
			// For example, a resource "foo" loads "avatar_prefabs/foo".
			string path = new StringBuilder().Append( EquipmentPrefabDirectory ).Append("/").Append( bodyRes ).ToString();
			UnityEngine.Object obj = DataLoader.GetAsset<UnityEngine.Object>( path );
			if( obj == null ){
				Debug.Log( "<color=red>AvatarEquipmentPrefab: No Equipment Prefab \"" + path + "\"</color>" );
				return;
			}
			// The instance is temporary: it is parented under root only while its pieces are moved
			// out, then destroyed.
			GameObject objInst = UnityEngine.Object.Instantiate( obj ) as GameObject;
			
			Transform body = objInst.transform;
			objInst.transform.parent = root;
			// Each call moves one prefab child, named in the fourth argument, onto a bone; for
			// instance the prefab child "L_hand_01" goes to LeftHand1 with the UPARM_L depth.
			ApplyBodyPart( root, BodyParts.Chest,			body, "chest",		g_partsOfs[ (int)PARTS_TYPE.CHEST ] );
			ApplyBodyPart( root, BodyParts.Waist,			body, "waist",		g_partsOfs[ (int)PARTS_TYPE.WAIST ] );
			ApplyBodyPart( root, BodyParts.CloakAttach,		body, "cloak",		g_partsOfs[ (int)PARTS_TYPE.CLOAK ] );
			ApplyBodyPart( root, BodyParts.LeftHand1,		body, "L_hand_01",	g_partsOfs[ (int)PARTS_TYPE.UPARM_L ] );
			ApplyBodyPart( root, BodyParts.LeftHand2,		body, "L_hand_02",	g_partsOfs[ (int)PARTS_TYPE.FRARM_L ] );
			ApplyBodyPart( root, BodyParts.RightHand1,		body, "R_hand_01",	g_partsOfs[ (int)PARTS_TYPE.UPARM_R ] );
			ApplyBodyPart( root, BodyParts.RightHand2,		body, "R_hand_02",	g_partsOfs[ (int)PARTS_TYPE.FRARM_R ] );
			ApplyBodyPart( root, BodyParts.LeftLeg1,		body, "L_leg_01",	g_partsOfs[ (int)PARTS_TYPE.THIGH_L ] );
			ApplyBodyPart( root, BodyParts.LeftLeg2,		body, "L_leg_02",	g_partsOfs[ (int)PARTS_TYPE.LEG_L ] );
			ApplyBodyPart( root, BodyParts.RightLeg1,		body, "R_leg_01",	g_partsOfs[ (int)PARTS_TYPE.THIGH_R ] );
			ApplyBodyPart( root, BodyParts.RightLeg2,		body, "R_leg_02",	g_partsOfs[ (int)PARTS_TYPE.LEG_R ] );
			// Pieces already re-parented onto bones survive; whatever is still left under the
			// instance is destroyed with it.
			if( objInst ) UnityEngine.Object.Destroy( objInst );
		}

		private void ApplyBodyPart( Transform root, BodyParts modelPart, Transform body, string bodyPartName, float zOffset )
		{
			// Find with a plain name searches direct children only, and a prefab lacking a piece
			// simply skips it.
			Transform partTrans = body.Find( bodyPartName );
			if( !partTrans ) return;
			partTrans.gameObject.layer = layer_;
			// The layer is set on the piece alone, not its children, before it is moved onto the
			// bone found by path.
			partTrans.parent = root.Find( modelPart );
			Vector3 pos = partTrans.parent.position;
			// x and y come from the bone, but z is root z plus step times factor; with step
			// -0.002, the waist factor 4.5 gives root z - 0.009.
			pos.z = root.position.z + intervalPerPrio_*zOffset;
			partTrans.position = pos;
			partTrans.localRotation = Quaternion.identity;
			partTrans.localScale = Vector3.one;
			// Recorded so SetDisp, SetAlpha and DestroyParts can reach the piece later.
			bodyParts_.Add( partTrans.gameObject );
		}
		
		private void InstantiateLeftHandEquip( Transform root, string leftHandRes, bool leftHandisWeapon )
		{
			if( leftHandRes == string.Empty ) return;
			string path = new StringBuilder().Append( EquipmentPrefabDirectory ).Append("/").Append( leftHandRes ).ToString();
			UnityEngine.Object obj = DataLoader.GetAsset<UnityEngine.Object>( path );
			if( obj == null ){
				Debug.Log( "<color=red>AvatarEquipmentPrefab: No Equipment Prefab \"" + path + "\"</color>" );
				return;
			}
			GameObject objInst = UnityEngine.Object.Instantiate( obj ) as GameObject;
			// Only the prefab's first child is kept as the displayed item; the rest goes when
			// objInst is destroyed.
			leftHand_ = objInst.transform.GetChild(0);
			leftHand_.gameObject.layer = layer_;
			if( leftHandisWeapon ){
				leftHandRef_[0] = root.Find( BodyParts.LeftWeaponAttach );
				leftHandRef_[1] = root.Find( BodyParts.RightWeaponAttach );
				// The parent is set, but the position is not; the first SetupPartsDisp call places
				// the item.
				leftHand_.parent =  parentRootTransform_;
				// With the default step, a left weapon gets -0.002*7.5 = -0.015 normally and
				// -0.002*-2.4 = 0.0048 when mirrored.
				leftHandOfs_[0] = intervalPerPrio_*g_partsOfs[ (int)PARTS_TYPE.WEAPON_L ];	// 左手武器
				leftHandOfs_[1] = intervalPerPrio_*g_partsOfs[ (int)PARTS_TYPE.WEAPON_R ];
			} else {
				leftHandRef_[0] = root.Find( BodyParts.LeftShieldAttach );
				leftHandRef_[1] = root.Find( BodyParts.RightShieldAttach );
				leftHand_.parent =  parentRootTransform_;
				leftHandOfs_[0] = intervalPerPrio_*g_partsOfs[ (int)PARTS_TYPE.SHIELD_L ];	// 左手盾
				leftHandOfs_[1] = intervalPerPrio_*g_partsOfs[ (int)PARTS_TYPE.SHIELD_R ];
			}
			// The kept child has already been moved out, so destroying the instance only removes
			// its leftovers.
			if( objInst ) UnityEngine.Object.Destroy( objInst );
		}
		
		private void InstantiateRightHandEquip( Transform root, string rightHandRes, bool rightHandisWeapon )
		{
			if( rightHandRes == string.Empty ) return;
			string path = new StringBuilder().Append( EquipmentPrefabDirectory ).Append("/").Append( rightHandRes ).ToString();
			UnityEngine.Object obj = DataLoader.GetAsset<UnityEngine.Object>( path );
			if( obj == null ){
				Debug.Log( "<color=red>AvatarEquipmentPrefab: No Equipment Prefab \"" + path + "\"</color>" );
				return;
			}
			GameObject objInst = UnityEngine.Object.Instantiate( obj ) as GameObject;
			// Mirrors the left-hand setup, with own-side nodes and depths in slot 0 and the left
			// side's in slot 1.
			rightHand_ = objInst.transform.GetChild(0);
			rightHand_.gameObject.layer = layer_;
			if( rightHandisWeapon ){
				rightHandRef_[0] = root.Find( BodyParts.RightWeaponAttach );
				rightHandRef_[1] = root.Find( BodyParts.LeftWeaponAttach );
				rightHand_.parent =  parentRootTransform_;
				rightHandOfs_[0] = intervalPerPrio_*g_partsOfs[ (int)PARTS_TYPE.WEAPON_R ];	// 右手武器
				rightHandOfs_[1] = intervalPerPrio_*g_partsOfs[ (int)PARTS_TYPE.WEAPON_L ];
			} else {
				rightHandRef_[0] = root.Find( BodyParts.RightShieldAttach );
				rightHandRef_[1] = root.Find( BodyParts.LeftShieldAttach );
				rightHand_.parent =  parentRootTransform_;
				rightHandOfs_[0] = intervalPerPrio_*g_partsOfs[ (int)PARTS_TYPE.SHIELD_R ];	// 右手盾
				rightHandOfs_[1] = intervalPerPrio_*g_partsOfs[ (int)PARTS_TYPE.SHIELD_L ];
			}
			if( objInst ) UnityEngine.Object.Destroy( objInst );
		}
		
		/// <summary>
		/// References are not cleared, so the instance should not be used after this.
		/// </summary>
		private void DestroyParts()
		{
			bodyParts_.ForEach( x => {
				UnityEngine.Object.Destroy( x );
			});
			if( leftHand_ ) UnityEngine.Object.Destroy( leftHand_.gameObject );
			if( rightHand_ ) UnityEngine.Object.Destroy( rightHand_.gameObject );
		}

		private void SetupPartsDisp()
		{
			int revFlag = 0;
			// A negative x scale on the parent root marks the mirrored facing and selects slot 1
			// of the hand arrays.
			if( parentRootTransform_.localScale.x < 0.0f ) revFlag = 1;	// 反転時
			
			if( leftHand_ ){
				SetupPartsTransform( leftHand_, leftHandRef_[ revFlag ], leftHandOfs_[ revFlag ] );
			}
			if( rightHand_ ){
				SetupPartsTransform( rightHand_, rightHandRef_[ revFlag ], rightHandOfs_[ revFlag ] );
			}
		}

		private void SetupPartsTransform( Transform trf, Transform refTransform, float ofsZ )
		{
			// Skips a hand whose attach node was not found under root.
			if( !trf || !refTransform ) return;
			var rootPos = parentRootTransform_.position;
			var rootScale = parentRootTransform_.lossyScale;
			// Converts the attach node's world x and y into parent-root space by subtracting the
			// root position and dividing by its lossy scale per axis, with rotation not taken into
			// account. For example, root at x 10 with scale -1 and node at x 8 gives local x 2. Z
			// ignores the node and uses weaponBasePos_.z plus the side's offset.
			var partsPos = new Vector3( (refTransform.position.x - rootPos.x)/rootScale.x,
			                           (refTransform.position.y - rootPos.y)/rootScale.y,
			                           (weaponBasePos_.z + ofsZ - rootPos.z)/rootScale.z );
			trf.localPosition = partsPos;
			// World rotation is copied from the node, while local scale is reset to one so any
			// mirroring comes from the parent's scale.
			trf.rotation = refTransform.rotation;
			trf.localScale = Vector3.one;
		}
	}
}
