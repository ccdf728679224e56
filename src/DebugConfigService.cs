/*
 * Hands one shared DebugConfig to callers through static methods; a registered config takes
 * precedence over the built-in default, and unregistering falls back to the default.
 */
using UnityEngine;

public class DebugConfigService
{
	/// <summary>生成インスタンス</summary>
	private static DebugConfig CurrentConfig = null;
	
	/// <summary>
	/// コンストラクタです。
	/// </summary>
	public DebugConfigService()
	{
	}
	
	private static DebugConfig DefaultConfig = new DebugConfig();
	
	/// <summary>
	/// Configを取得します。
	/// </summary>
	public static DebugConfig GetConfig()
	{
		return (CurrentConfig == null) ? DefaultConfig : CurrentConfig;
	}
	
	public static void SpriteDebugCallback(solritor.Sprite spr)
	{
		GetConfig().SpriteDebugCallback(spr);
	}
	
	/// <summary>
	/// Writes the static slot, so any service instance replaces the config that every caller sees.
	/// </summary>
	public void RegisterConfig(DebugConfig config)
	{
		CurrentConfig = config;
	}
	
	public void UnregisterConfig()
	{
		CurrentConfig = null;
	}
}
