///============================================================================
/// <summary>
/// 共通パーツ基底クラス
/// </summary>
///============================================================================
using UnityEngine;
using solritor;

//-----------------------------------------------------------------------------
public class CommonPartsBase
{
    /// <summary>
    /// Shared visibility flag; subclasses combine it with per-control flags before passing it to
    /// their UI controls.
    /// </summary>
    protected bool isDisp_;
    protected bool isOperate_;
    protected bool isCamouflage_;

    /// <summary>
    /// Parts start visible and operable, and not camouflaged.
    /// </summary>
    public CommonPartsBase()
    {
        isDisp_     = true;
        isOperate_  = true;
        isCamouflage_ = false;
    }

    public virtual void SetDisp( bool isDisp )
    {
        SetDisp( isDisp, false );
    }

    /// <summary>
    /// The base class only records the flag and ignores isImmediately; subclasses override this to
    /// also push the state to their controls.
    /// </summary>
    public virtual void SetDisp( bool isDisp, bool isImmediately )
    {
        isDisp_ = isDisp;
    }

    public virtual bool IsDisp()
    {
        return isDisp_;
    }

    public virtual void SetOperate( bool isOperate )
    {
        isOperate_ = isOperate;
    }

    public virtual bool IsOperate()
    {
        return isOperate_;
    }

    //カモフラージュセット
    public virtual void SetCamouflage( bool isCamouflage )
    {
        isCamouflage_ = isCamouflage;
    }
    public virtual bool IsCamouflage()
    {
        return isCamouflage_;
    }
};
