///============================================================================
/// <summary>
/// ダイアログボックスUI
/// </summary>
///============================================================================
using System.Collections.Generic;
using UnityEngine;
using solritor;

//-----------------------------------------------------------------------------
namespace Pelrania
{
    ///-------------------------------------------------------------------------
    /// <summary>
    /// Yes Noダイアログパラメタ構造体
    /// </summary>
    ///-------------------------------------------------------------------------
    public struct DialogYesNoParam
    {
        /// <summary>
        /// Label for the affirmative button.
        /// </summary>
        public string yesText;  // はいの表記
        public string noText;   // いいえの表記
        /// <summary>
        /// The constructor sets both button types, but new DialogYesNoParam() without arguments
        /// leaves them at the enum's zero value instead.
        /// </summary>
        public GameConst.CommonButtonType yesButtonType;    // はいボタンの種別
        public GameConst.CommonButtonType noButtonType;     // いいえボタンの種別
        //無効演出を与えたボタン
        public bool isYesOperateInvalid;
        /// <summary>
        /// Both invalid flags start false in the constructor, so both buttons stay operable unless
        /// a caller sets them.
        /// </summary>
        public bool isNoOperateInvalid;

        //新規作成時にはYesNoの表記だけ必須
        public DialogYesNoParam( string _yesText, string _noText = null )
        {
            yesText = _yesText;
            // noText stays null when the caller passes only the yes text.
            noText  = _noText;
            yesButtonType = GameConst.CommonButtonType.Affirmative;
            noButtonType  = GameConst.CommonButtonType.Negative;
            isYesOperateInvalid = false;
            isNoOperateInvalid  = false;
        }
    };

    ///-------------------------------------------------------------------------
    /// <summary>
    /// マルチチョイスダイアログパラメタ構造体
    /// </summary>
    ///-------------------------------------------------------------------------
    public struct DialogManyChoicesParam
    {
        //選択肢情報
        public struct ChoiceInfo
        {
            /// <summary>
            /// Label shown on this choice.
            /// </summary>
            public string       text;       // 選択肢の表記
            public GameConst.CommonButtonType buttonType;   // ボタンの種別

            public bool         isFitToMax; // 最大サイズに合わせて幅を調整するか

            //新規作成時のデフォルト処理
            public ChoiceInfo( string _text )
            {
                text        = _text;
                buttonType  = GameConst.CommonButtonType.Affirmative;
                // Only the text is required; the button type defaults to Affirmative and
                // isFitToMax to false.
                isFitToMax  = false;
            }
        }
        //表示全体要素
        public List<ChoiceInfo> choiceInfoes;
    };

    ///-------------------------------------------------------------------------
    /// <summary>
    /// 街での入口選択用パラメタ構造体
    /// </summary>
    ///-------------------------------------------------------------------------
    public struct DialogTownEnterSpotParam
    {
        public 	SpotType 	spotType;       // スポット種別
        public	string		spotName;       // スポット名
        /// <summary>
        /// Both flags start false in the constructor, so a spot is selectable and not reachable by
        /// carriage until a caller sets them.
        /// </summary>
        public	bool	    isLimited;      // 選択不能か
        public	bool	    isTravel;       // 馬車で行けるか

        //新規作成時にはスポット種別・スポット名だけ必須
        public DialogTownEnterSpotParam( SpotType _spotType, string _spotName )
        {
            // Only the spot type and name are required.
            spotType  = _spotType;
            spotName  = _spotName;
            isLimited = false;
            isTravel  = false;
        }
    };

    ///-------------------------------------------------------------------------
    /// <summary>
    /// 街のプレイヤー情報構造体
    /// </summary>
    ///-------------------------------------------------------------------------
    public struct DialogTownPlayerParam
    {
        public string playerName;   // プレイヤー名の表記
        public PlayerJob job;       // 職業
        /// <summary>
        /// Level starts at 0 and job at Warrior when only the name is given.
        /// </summary>
        public int level;           // レベル
        /// <summary>
        /// All five flags start false in the constructor.
        /// </summary>
        public	bool	isMyself;   // 自分のユーザーか
        public	bool	isLimited;  // 選択不能か
        public	bool	isInParty;  // パーティ参加か
        public	bool	isFullMember; // パーティが満員か
        public	bool	isCostOver;   // コストオーバーか

        //新規作成時にはプレイヤー名だけ必須
        public DialogTownPlayerParam( string _playerName )
        {
            playerName    = _playerName;
            job           = PlayerJob.Warrior;
            level         = 0;
            isMyself      = false;
            isLimited     = false;
            isInParty     = false;
            isFullMember  = false;
            isCostOver    = false;
        }
    };

    ///-------------------------------------------------------------------------
    /// <summary>
    /// 街ダンジョン帰還確認用パラメタ構造体
    /// </summary>
    ///-------------------------------------------------------------------------
    public struct DialogTownReturnDungeonParam
    {
        /// <summary>
        /// No constructor is declared, so a default value has every flag false and a null townID.
        /// </summary>
        public bool isTravel;   // 旅の途中か
        public bool isFinish;   // ダンジョン終了か
        public bool isWin;      // 勝利か
        public string townID;   // 帰還先の街ID
    };

};  // namespace Pelrania
