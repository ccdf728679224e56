/*
 * Holds six mutable debug settings. Init runs from the constructor and sets AutoNet and
 * SpriteDetection off, FollowCamera and AvatarAtlas on, and both type selections to None.
 */
using UnityEngine;

public class DebugConfig
{
	private const bool IS_AUTO_NET_DEFAULT = false;
	private const bool IS_SPRITE_DETECTION_DEFAULT = false;
	private const bool IS_FOLLOW_CAMERA_DEFAULT = true;
	private const bool IS_AVATAR_ATLAS_DEFAULT = true;
	private const TownType TOWN_TYPE_DEFAULT = TownType.None;
	private const BattleBgType BATTLE_BG_TYPE_DEFAULT = BattleBgType.None;
	
	/// <summary>
	/// コンストラクタです。
	/// </summary>
	public DebugConfig()
	{
		Init();
	}
	
	private void Init()
	{
		AutoNet = false;
		SpriteDetection = false;
		FollowCamera = true;
		AvatarAtlas = true;
		TownType = global::TownType.None;
		BattleBgType = global::BattleBgType.None;
	}
	
	/// <summary>
	/// The is auto net.
	/// </summary>
	public bool AutoNet
	{
		get;
		set;
	}
	
	public bool SpriteDetection
	{
		get;
		set;
	}
	
	public bool FollowCamera
	{
		get;
		set;
	}
	
	public bool AvatarAtlas
	{
		get;
		set;
	}
	
	public TownType TownType
	{
		get;
		set;
	}
	
	public BattleBgType BattleBgType
	{
		get;
		set;
	}
	
	public void SpriteDebugCallback(solritor.Sprite spr)
	{
		// Tints the sprite red while SpriteDetection is on and white otherwise, so a changed flag
		// shows on each sprite at its next callback.
		spr.SetVertexColor(SpriteDetection ? Color.red : Color.white);
	}
}
