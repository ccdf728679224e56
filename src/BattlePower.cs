/*
 * Holds six integer battle stats and offers whole-set operations on them: zeroing, copying,
 * equality, per-field add and subtract, linear interpolation between two sets, and conversion to
 * and from a string-keyed dictionary. Each operation touches every stat in the same order, so a
 * new stat has to be added to all of them. BattleConst below is a separate holder of float tuning
 * constants with no code of its own.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
// 戦闘に使うパワー
public class BattlePower
{
	/// <summary>
	/// Unity serializes the private backing fields marked SerializeField, so values set in the
	/// inspector or saved with an asset are stored here, not through the properties.
	/// </summary>
	[SerializeField]
	private int _Hp;
	public int Hp
	{ set { this._Hp = value; } get { return this._Hp; } }
	
	[SerializeField]
	private int _MaxHp;
	public int MaxHp
	{ set { this._MaxHp = value; } get { return this._MaxHp; } }
	
	[SerializeField]
	private int _Attack;
	public int Attack
	{ set { this._Attack = value; } get { return this._Attack; } }
	
	[SerializeField]
	private int _Defense;
	public int Defense
	{ set { this._Defense = value; } get { return this._Defense; } }
	
	[SerializeField]
	private int _Magic;
	public int Magic
	{ set { this._Magic = value; } get { return this._Magic; } }
	
	[SerializeField]
	private int _Agility;
	public int Agility
	{ set { this._Agility = value; } get { return this._Agility; } }

	/// <summary>
	/// Construction runs Init and PreDestroy runs Term; both bodies are empty, so neither call
	/// changes any stat.
	/// </summary>
	public BattlePower()
	{
		Init();
	}

	public void PreDestroy()
	{
		Term();
	}

	private void Init()
	{
	}
		
	private void Term()
	{
	}

	// 全ての値を０に設定
	public void Clear()
	{
		Hp = 0;
		MaxHp = 0;
		Attack = 0;
		Defense = 0;
		Magic = 0;
		Agility = 0;
	}

	// 全ての値を与えられたパワーの値に設定
	public void CopyFrom(BattlePower power)
	{
		solritor.Debug.Assert(power != null);
		
		Hp = power.Hp;
		MaxHp = power.MaxHp;
		Attack = power.Attack;
		Defense = power.Defense;
		Magic = power.Magic;
		Agility = power.Agility;
	}
	
	// 同値判定
	public bool IsEqual(BattlePower power)
	{
		solritor.Debug.Assert(power != null);
		
		// Returns false at the first differing stat; two sets are equal only when all six integers
		// match exactly.
		if (Hp != power.Hp)
			return false;
		if (MaxHp != power.MaxHp)
			return false;
		if (Attack != power.Attack)
			return false;
		if (Defense != power.Defense)
			return false;
		if (Magic != power.Magic)
			return false;
		if (Agility != power.Agility)
			return false;
		
		return true;
	}

	// パラメータの加算
	public void Add(BattlePower power)
	{
		solritor.Debug.Assert(power != null);

		// Nothing is clamped: after adding, Hp can exceed MaxHp, and Sub can drive any stat below
		// zero.
		Hp += power.Hp;
		MaxHp += power.MaxHp;
		Attack += power.Attack;
		Defense += power.Defense;
		Magic += power.Magic;
		Agility += power.Agility;
	}

	// パラメータの減算
	public void Sub(BattlePower power)
	{
		solritor.Debug.Assert(power != null);

		// Mirrors Add field by field, so Sub after Add with the same power restores the earlier
		// values unless an int overflow occurred.
		Hp -= power.Hp;
		MaxHp -= power.MaxHp;
		Attack -= power.Attack;
		Defense -= power.Defense;
		Magic -= power.Magic;
		Agility -= power.Agility;
	}
	
	// パラメータの線形補間
	public void Interpolate(BattlePower power1, BattlePower power2, float ratio)
	{
		// A single ratio is treated as numer over a denominator of 1: ratio 0 yields power1, 1
		// yields power2, and values outside 0..1 extrapolate.
		Interpolate(power1, power2, ratio, 1.0f);
	}
	public void Interpolate(BattlePower power1, BattlePower power2, float numer, float denom)
	{
		solritor.Debug.Assert(power1 != null);
		solritor.Debug.Assert(power2 != null);
		solritor.Debug.Assert(denom > 0.0f);
		
		// A zero or negative denominator falls back to a plain copy of power1 instead of dividing.
		if (denom <= 0.0f)
		{
			CopyFrom(power1);
			return;
		}

		// Each stat is power1 + (power2 - power1) * numer / denom computed in float, plus 0.000001
		// so a result like 14.9999995 does not truncate to 14, then cast to int, which truncates
		// toward zero. Example: Hp 10 to 20 with numer 1, denom 3 gives 13.333 then 13; 20 to 10
		// gives 16.667 then 16.
		Hp = (int)(power1.Hp + ((power2.Hp - power1.Hp) * numer / denom) + 0.000001f);
		MaxHp = (int)(power1.MaxHp + ((power2.MaxHp - power1.MaxHp) * numer / denom) + 0.000001f);
		Attack = (int)(power1.Attack + ((power2.Attack - power1.Attack) * numer / denom) + 0.000001f);
		Defense = (int)(power1.Defense + ((power2.Defense - power1.Defense) * numer / denom) + 0.000001f);
		Magic = (int)(power1.Magic + ((power2.Magic - power1.Magic) * numer / denom) + 0.000001f);
		Agility = (int)(power1.Agility + ((power2.Agility - power1.Agility) * numer / denom) + 0.000001f);
	}

	// バトルパワーデータの取得とパース
	public IDictionary GetProgressData()
	{
		// Keys are fixed strings read back by ParseProgressData; Agility is stored under "speed",
		// not "agility". Values are boxed ints.
		IDictionary data = new Dictionary<string, object>();
		data.Add("hp", Hp);
		data.Add("maxHp", MaxHp);
		data.Add("attack", Attack);
		data.Add("defense", Defense);
		data.Add("magic", Magic);
		data.Add("speed", Agility);
		
		return data;
	}

	public void ParseProgressData(IDictionary data)
	{
		// Each key is optional: a missing key or a null value leaves that stat unchanged, so
		// partial data updates only the listed stats. Values go through ToString and int.Parse,
		// which throws FormatException for non-integer text such as "1.5".
		if (data == null)
			return;
		
		if (data.Contains("hp") && data["hp"] != null)
			Hp = int.Parse(data["hp"].ToString());
		if (data.Contains("maxHp") && data["maxHp"] != null)
			MaxHp = int.Parse(data["maxHp"].ToString());
		if (data.Contains("attack") && data["attack"] != null)
			Attack = int.Parse(data["attack"].ToString());
		if (data.Contains("defense") && data["defense"] != null)
			Defense = int.Parse(data["defense"].ToString());
		if (data.Contains("magic") && data["magic"] != null)
			Magic = int.Parse(data["magic"].ToString());
		if (data.Contains("speed") && data["speed"] != null)
			Agility = int.Parse(data["speed"].ToString());
	}
}


/// <summary>
/// Paired _MAX and _MIN constants bound the same rate. MUG_SUCCESS_RATE_BY_AGILITY spans -0.4 to
/// 0.4 and RESISTANCE_DAMAGE_MAGNIFY_RATIO is negative, so these values can be below zero.
/// </summary>
public class BattleConst
{
	public const float		ATTACK_ACCURACY_MAX = 1.0f;									// 攻撃命中率上限
	public const float		ATTACK_ACCURACY_MIN = 0.3f;									// 攻撃命中率下限
	public const float		AGILITY_RATIO_FOR_ATTACK_ACCURACY_MAX = 1.0f;				// 攻撃命中率に影響する素早さの倍率の上限
	public const float		AGILITY_RATIO_FOR_ATTACK_ACCURACY_MIN = 0.3f;				// 攻撃命中率に影響する素早さの倍率の下限

	public const float		SUPERIOR_ESSENCE_DAMAGE_MAGNIFY_RATIO = 1.25f;				// 有利属性の倍率
	public const float		INFERIOR_ESSENCE_DAMAGE_MAGNIFY_RATIO = 0.75f;				// 不利属性の倍率

	public const float		SUPERIOR_ESSENCE_SYMPATHY_DAMAGE_MAGNIFY_RATIO = 1.25f;		// 有利属性からのこうげきに対する、シンパシー属性による倍率
	public const float		INFERIOR_ESSENCE_SYMPATHY_DAMAGE_MAGNIFY_RATIO = 0.75f;		// 不利属性からのこうげきに対する、シンパシー属性による倍率

	public const float		WEAKPOINT_DAMAGE_MAGNIFY_RATIO = 0.5f;						// 弱点による倍率
	public const float		RESISTANCE_DAMAGE_MAGNIFY_RATIO = -0.25f;					// 耐性による倍率

	public const float		STATUS_SUCCESS_RATE_MAX = 1.0f;							// ステータス異常付与成功率上限
	public const float		STATUS_SUCCESS_RATE_MIN = 0.0f;							// ステータス異常付与成功率下限

	public const float		COLLECT_SUCCESS_RATE_MAX = 1.0f;						// アイテム収集成功率上限
	public const float		COLLECT_SUCCESS_RATE_MIN = 0.8f;						// アイテム収集成功率下限

	public const float		MUG_SUCCESS_RATE_MAX = 0.25f;							// アイテムぬすみ成功率上限
	public const float		MUG_SUCCESS_RATE_MIN = 0.05f;							// アイテムぬすみ成功率下限
	public const float		MUG_SUCCESS_RATE_BY_AGILITY_MAX = 0.4f;					// 素早さに影響する盗み成功の上限
	public const float		MUG_SUCCESS_RATE_BY_AGILITY_MIN = -0.4f;				// 素早さに影響する盗み成功の下限

	public const float		ESCAPE_SUCCESS_RATE_MAX = 0.8f;							// 逃走成功率上限
	public const float		ESCAPE_SUCCESS_RATE_MIN = 0.2f;							// 逃走成功率下限

	public const float		IN_CONFUSION_ACTION_RATE = 0.7f;						// 混乱時に通常行動をとる割合
}
