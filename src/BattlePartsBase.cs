/// <summary>
/// Holds the shown and operable flags shared by battle UI parts, both true on construction; the
/// one-argument SetDisp forwards to the two-argument overload, which derived parts such as
/// BattleMenu override to push the flag to their controls.
/// </summary>
public class BattlePartsBase
{
	protected bool			isDisp_;
	protected bool			isOperate_;

	//--------------------------------------------------------
	public
	BattlePartsBase()
	{
		isDisp_       = true;
		isOperate_    = true;
	}

	//--------------------------------------------------------
	public virtual void SetDisp(bool isDisp)
	{
		SetDisp(isDisp, false);
	}
	//--------------------------------------------------------
	public virtual void SetDisp(bool isDisp, bool isImmediately)
	{
		isDisp_ = isDisp;
	}
	//--------------------------------------------------------
	public virtual void SetOperate(bool isOperate)
	{
		isOperate_ = isOperate;
	}
}
