///============================================================================
/// <summary>
/// アバター編集背景UI
///   avatar edit background screen UI
/// </summary>
///============================================================================
using UnityEngine;
using solritor;

namespace Pelrania
{
/// <summary>
/// Background of the avatar profile/edit/confirm screens: the avatar edit wall image at full fit,
/// made on construction and destroyed in PreDestroy.
/// </summary>
public class AvatarEditBg : BackdropBg
{
    //初期化[コンストラクタ]
    public AvatarEditBg()
    {
        CreateBg( "avatar_edit/avatar_edit_bg", FIT_TYPE.FULL );
    }
    //終了化
    override public void PreDestroy()
    {
        DestroyBg();
    }
};
} // namespace Pelrania
