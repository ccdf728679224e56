using UnityEngine;

namespace Pelrania
{
	// UIコントロールの生成情報.
	// Plain records handed to UIMng.AddXxx / DeleteXxx. name_ is the key (compared by its hash).
	// scale_ is a Vector2 that the controls widen to Vector3. The ctor parameter names are used as
	// named arguments by callers, so they must stay as they are. Clone is a shallow copy: arrays
	// such as uvs_ are shared, and callers replace them rather than edit them.

	// ウィンドウ(9分割メッシュ).
	public class UIWindowBuildInfo
	{
		public string	name_;					// 名前.
		public Vector3	pos_;					// 位置.
		public Vector2	scale_ = Vector2.one;	// スケール.
		public Vector2	size_;					// サイズ.
		public float[]	uvs_;					// UV(8個: U始点,左,中,右幅, V始点,上,中,下高さ).
		public bool		isFixedAspectRatio_;	// 縦横比を固定するか.
		public string	resPath_;				// テクスチャのパス.
		public string	shareName_;				// マテリアルを共有するコントロール名.

		public UIWindowBuildInfo( string name_, Vector3 pos_, Vector2 size_, float[] uvInfo_, bool raycast_, string resourceName_, string parentName_ )
		{
			this.name_ = name_;
			this.pos_ = pos_;
			this.size_ = size_;
			this.uvs_ = uvInfo_;
			this.isFixedAspectRatio_ = raycast_;
			this.resPath_ = resourceName_;
			this.shareName_ = parentName_;
		}

		public UIWindowBuildInfo Clone() { return (UIWindowBuildInfo)MemberwiseClone(); }
	}

	// ウィンドウボタン(9分割メッシュ + OFF/ON/入力不可のアニメ番号).
	// The animation number selects the 8-float block uvs_[8n..8n+7].
	public class UIWindowButtonBuildInfo
	{
		public string	name_;
		public Vector3	pos_;
		public Vector2	scale_ = Vector2.one;
		public Vector2	size_;
		public float[]	uvs_;
		public bool		isFixedAspectRatio_;
		public int		animNoOff_;				// OFF状態アニメ番号.
		public int		animNoOn_;				// ON状態(タッチ中,決定)アニメ番号.
		public int		animNoDisable_;			// 入力不可状態アニメ番号.
		public string	resPath_;
		public string	shareName_;

		public UIWindowButtonBuildInfo( string name_, Vector3 pos_, Vector2 size_, float[] uvInfo_, bool raycast_, int animNoOff_, int animNoOn_, int animNoPress_, string resourceName_, string parentName_ = null )
		{
			this.name_ = name_;
			this.pos_ = pos_;
			this.size_ = size_;
			this.uvs_ = uvInfo_;
			this.isFixedAspectRatio_ = raycast_;
			this.animNoOff_ = animNoOff_;
			this.animNoOn_ = animNoOn_;
			this.animNoDisable_ = animNoPress_;
			this.resPath_ = resourceName_;
			this.shareName_ = parentName_;
		}

		// アニメ番号なし(全状態0番).
		public UIWindowButtonBuildInfo( string name_, Vector3 pos_, Vector2 size_, float[] uvInfo_, bool raycast_, string resourceName_, string parentName_ )
			: this( name_, pos_, size_, uvInfo_, raycast_, 0, 0, 0, resourceName_, parentName_ )
		{
		}

		public UIWindowButtonBuildInfo Clone() { return (UIWindowButtonBuildInfo)MemberwiseClone(); }
	}

	// メッセージ.
	// The text is either given directly, or as a message label resolved through TextMng when it is
	// read, so tables built before the text data is loaded still show the right text.
	public class UIMessageBuildInfo
	{
		public string	name_;
		public Vector3	pos_;
		public Vector2	scale_ = Vector2.one;
		public string	msgLabel_;				// メッセージID(nullなら直接指定の文字列).
		public TextMng.TextSetID	setID_;		// メッセージIDのテキストセット.
		private string	text_;					// 直接指定の文字列.

		// 表示文字列(nullなら開始しない).
		public string dispString_ {
			get {
				if( msgLabel_ == null )		return text_;
				if( msgLabel_.Length == 0 )	return string.Empty;
				return TextMng.GetTextObj( msgLabel_, setID_ ).GetDispText( 0 );
			}
		}

		public UIMessageBuildInfo( string name_ )
		{
			this.name_ = name_;
		}

		public UIMessageBuildInfo( string name_, Vector3 pos_, Vector2 scale_, string dispString_ )
		{
			this.name_ = name_;
			this.pos_ = pos_;
			this.scale_ = scale_;
			this.text_ = dispString_;
		}

		public UIMessageBuildInfo( string name_, Vector3 pos_, Vector2 refFixedSize_, string msgLabel_, TextMng.TextSetID setID_ )
		{
			this.name_ = name_;
			this.pos_ = pos_;
			this.scale_ = refFixedSize_;
			this.msgLabel_ = msgLabel_;
			this.setID_ = setID_;
		}

		public UIMessageBuildInfo Clone() { return (UIMessageBuildInfo)MemberwiseClone(); }
	}

	// スプライト(.uss).
	public class UISpriteBuildInfo
	{
		public string	name_;
		public Vector3	pos_;
		public Vector2	scale_;
		public string	animName_;				// 初期アニメ名(空なら指定しない).
		public string	resPath_;				// .ussのパス.
		public string	shareName_;				// マテリアルを共有するスプライト系コントロール名.

		// size: a zero size means the resource's own size (scale 1).
		public UISpriteBuildInfo( string name, Vector3 pos, Vector2 size, string animName, string resPath, string shareName = null )
		{
			name_ = name;
			pos_ = pos;
			scale_ = ( size == Vector2.zero ) ? Vector2.one : size;
			animName_ = animName;
			resPath_ = resPath;
			shareName_ = shareName;
		}

		public UISpriteBuildInfo Clone() { return (UISpriteBuildInfo)MemberwiseClone(); }
	}

	// スプライトボタン(.uss + OFF/ON/入力不可のアニメ名).
	public class UISpriteButtonBuildInfo
	{
		public string	name_;
		public Vector3	pos_;
		public Vector2	scale_;
		public string	baseNodeName_;			// 当たり判定を持つ基点ノード名(見つからなければ全ノード).
		public string	animNameOff_;			// 通常(OFF)状態アニメ名.
		public string	animNameOn_;			// 押下中,決定(ON)状態アニメ名.
		public string	animNameDisable_;		// 入力不可状態アニメ名.
		public string	resPath_;
		public string	shareName_;

		public UISpriteButtonBuildInfo( string name, Vector3 pos, Vector2 size, string baseNodeName, string animNameOff, string animNameOn, string animNameDisable, string resPath, string shareName )
		{
			name_ = name;
			pos_ = pos;
			scale_ = ( size == Vector2.zero ) ? Vector2.one : size;
			baseNodeName_ = baseNodeName;
			animNameOff_ = animNameOff;
			animNameOn_ = animNameOn;
			animNameDisable_ = animNameDisable;
			resPath_ = resPath;
			shareName_ = shareName;
		}

		public UISpriteButtonBuildInfo Clone() { return (UISpriteButtonBuildInfo)MemberwiseClone(); }
	}

	// 空ボタン(見た目なし、当たり判定のみ).
	public class UIEmptyButtonBuildInfo
	{
		public string	name_;
		public Vector3	pos_;
		public Vector2	scale_ = Vector2.one;
		public Vector2	size_;					// 当たり判定のサイズ.

		public UIEmptyButtonBuildInfo( string name_, Vector3 pos_, Vector2 size_ )
		{
			this.name_ = name_;
			this.pos_ = pos_;
			this.size_ = size_;
		}

		public UIEmptyButtonBuildInfo Clone() { return (UIEmptyButtonBuildInfo)MemberwiseClone(); }
	}

	// オブジェクトボタン(solritor.Obj). No caller builds one with a ctor; fill the fields.
	// A null resPath_ gives a button without an object; a null shareName_ loads on its own.
	public class UIObjButtonBuildInfo
	{
		public string	name_;
		public Vector3	pos_;
		public Vector2	scale_ = Vector2.one;
		public int		animNoOff_;
		public int		animNoOn_;
		public int		animNoDisable_ = -1;	// 負なら入力不可アニメを使わない.
		public string	resPath_;
		public string	shareName_;
	}
}
