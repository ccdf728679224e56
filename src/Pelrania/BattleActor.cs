/*
 * Gives every battle actor a default body. The status, damage, power and display accessors return
 * null, the name and ID accessors return empty strings, and the drop and state properties read
 * None or false and throw away any value assigned. These members are virtual, so derived actors
 * supply the real data. The one real computation is GetTotalParameterValue: it takes the base stat
 * from GetBattlePower and, for every stat except Hp, applies the flat bonus from
 * GetStatusParameterBonus and the ratio from GetStatusParameterMagnifyRatio.
 */
namespace Pelrania
{
	public class BattleActor : IBattleActor
	{
		public virtual CharacterActionStatus GetActionStatus()
		{
			return null;
		}

		public virtual CharacterBattleStatus GetBattleStatus()
		{
			return null;
		}
	
		public virtual BattleDamage GetBattleDamage()
		{
			return null;
		}

		public virtual BattlePower GetBattlePower()
		{
			return null;
		}

		public virtual CharacterStatusDisplay GetStatusDisplay()
		{
			return null;
		}

		// Give Status information
		public virtual float GetStatusParameterMagnifyRatio(Parameter parameter)
		{
			float retMagnifyRatio = 1.0f;
			
			CharacterBattleStatus status = GetBattleStatus();
			if( status != null ){
				int param;
				
				param = status.GetCombinedPercent( StatusEffect.ParamDown, parameter );
				if( param > 0 ){
					if( param >= 100 ){
						retMagnifyRatio = 0.0f;
					}else{
						retMagnifyRatio *= (100 - param) / 100.0f;
					}
				}
				
				param = status.GetCombinedPercent( StatusEffect.ParamUp, parameter );
				if( param > 0 ){
					if( param <= -100 ){
						retMagnifyRatio = 0.0f;
					}else{
						retMagnifyRatio *= (100 + param) / 100.0f;
					}
				}
			}
			
			return retMagnifyRatio;
		}
		
		/// <summary>
		/// The result is the combined ParamUp value minus the combined ParamDown value, so it can
		/// be negative.
		/// </summary>
		public virtual int GetStatusParameterBonus(Parameter parameter)
		{
			int retBonus = 0;
			
			CharacterBattleStatus status = GetBattleStatus();
			if( status != null ){
				int param;
				
				param = status.GetCombinedValue( StatusEffect.ParamDown, parameter );
				retBonus -= param;
				
				param = status.GetCombinedValue( StatusEffect.ParamUp, parameter );
				retBonus += param;
			}
			
			return retBonus;
		}

		public virtual int GetTotalParameterValue(Parameter parameter)
		{
			int param = 0;

			BattlePower power = GetBattlePower();
			if (power != null) {
				// A parameter not listed here keeps a base of 0.
				switch (parameter) {
				case Parameter.Hp:		param = power.MaxHp;		break;
				case Parameter.Attack:	param = power.Attack;		break;
				case Parameter.Defense:	param = power.Defense;		break;
				case Parameter.Magic:	param = power.Magic;		break;
				case Parameter.Speed:	param = power.Agility;		break;
				}
			}
			
			// Hp is returned as the raw MaxHp; status effects never change it here. Example for
			// Attack: base 100, bonus 20, ratio 1.2 gives (int)(120*1.2)=144. The cast truncates,
			// and a negative result is clamped to 0.
			if( parameter != Parameter.Hp ){
				float ratio = GetStatusParameterMagnifyRatio(parameter);
				int bonus = GetStatusParameterBonus(parameter);
				param = (int)((param + bonus) * ratio);
				if( param < 0 ){
					param = 0;
				}
			}
			
			return param;
		}
		
		public virtual string GetActorName()
		{
			return string.Empty;
		}

		public virtual string GetActorID()
		{
			return string.Empty;
		}

		public virtual string GetDropID(bool overkill, bool rare)
		{
			return string.Empty;
		}

		/// <summary>
		/// In this base class the getter is fixed and the setter discards the value; the other
		/// properties below work the same way.
		/// </summary>
		public virtual BattleDropType DropType
		{
			get
			{
				return BattleDropType.None;
			}
			set
			{
				BattleDropType val = value;
				return;
			}
		}

		public virtual BattleDropType StealType
		{
			get
			{
				return BattleDropType.None;
			}
			set
			{
				BattleDropType val = value;
				return;
			}
		}

		public virtual bool Boss
		{
			get
			{
				return false;
			}
			set
			{
				bool val = value;
				return;
			}
		}
		
		public virtual bool CanDrop
		{
			get
			{
				return false;
			}
			set
			{
				bool val = value;
				return;
			}
		}
		
		public virtual bool Collected
		{
			get
			{
				return false;
			}
			set
			{
				bool val = value;
				return;
			}
		}

		public virtual bool Overkill
		{
			get
			{
				return false;
			}
			set
			{
				bool val = value;
				return;
			}
		}

		public virtual bool Finished
		{
			get
			{
				return false;
			}
			set
			{
				bool val = value;
				return;
			}
		}
	}
}
