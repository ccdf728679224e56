namespace solritor
{
	/// <summary>
	/// アトリビュート種別. Bit index of the same-named Sprite.AttrFlag bit (Cell=0 ... User=30);
	/// the value read from the animation file.
	/// </summary>
	public enum SpriteAttributeKind
	{
		Invalid = -1,
		Cell, PosX, PosY, PosZ, RotX, RotY, RotZ, SclX, SclY, Alpha, Prio, FlipH, FlipV, Hide,
		Color, Vertex, PivotX, PivotY, AnchorX, AnchorY, SizeX, SizeY, ImgFlipH, ImgFlipV,
		UvTX, UvTY, UvRZ, UvSX, UvSY, BoundR, User,
		MaxCount,
		Num = MaxCount,
	}

	/// <summary>
	/// 色のブレンド種別. Material slot 1+value in Sprite.
	/// </summary>
	public enum SpriteBlendType
	{
		Mix = 0, Mul, Add, Sub,
		MaxCount,
	}

	/// <summary>
	/// ノード種. Normal nodes build their own quad; Prefab nodes reuse a prefab child.
	/// </summary>
	public enum SpriteNodeType
	{
		Invalid = -1,
		Normal, Prefab,
	}

	/// <summary>
	/// 補間種別. None and Invalid hold the earlier key's value until the next key.
	/// </summary>
	public enum SpriteInterpolationType
	{
		Invalid = -1,
		None, Linear, Hermite, Bezier, Acceleration, Deceleration,
		MaxCount,
	}
}
