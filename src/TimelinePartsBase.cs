/*
 * Holds display and operation flags for timeline parts, both true on construction; one-argument
 * SetDisp forwards with isImmediately false.
 */
using UnityEngine;

public class TimelinePartsBase
{
	protected bool isDisp_;
	protected bool isOperate_;

	public TimelinePartsBase()
	{
		isDisp_ = true;
		isOperate_ = true;
	}

	public virtual void SetDisp(bool isDisp)
	{
		SetDisp(isDisp, false);
	}
	public virtual void SetDisp(bool isDisp, bool isImmediately)
	{
		isDisp_ = isDisp;
	}
	public virtual void SetOperate(bool isOperate)
	{
		isOperate_ = isOperate;
	}
}
