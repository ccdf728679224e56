/*
 * Base state for world map parts: display and operation flags, both true at construction. The
 * one-argument SetDisp forwards to the two-argument virtual one.
 */
using System.Security.Cryptography;
using UnityEngine;
using solritor;

public class WorldMapPartsBase
{	
	protected bool isDisp_ ;		// 表示状態.
	protected bool isOperate_ ;		// 操作受付状態.
	
	public WorldMapPartsBase()
	{
		isDisp_ = true;
		isOperate_ = true;
	}
	
	// 表示状態の変更.
	public virtual void SetDisp( bool isDisp )
	{
		SetDisp( isDisp, false );
	}
	public virtual void SetDisp( bool isDisp, bool isImmediately )
	{
		isDisp_ = isDisp;
	}
	
	// 操作受付状態の変更.
	public virtual void SetOperate( bool isOperate )
	{
		isOperate_ = isOperate;
	}
}
