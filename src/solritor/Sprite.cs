/*
 * Loads a binary animation asset into a tree of display nodes, texture cell tables, per-blend
 * materials and keyed animations, then poses every node once per Update from the selected
 * animation's current frame. LoadShare clears earlier data, resets the transform parameters and
 * reads the header, node, cell and animation blocks in that order from one reader. Each block's
 * offsets are relative to where that block starts. TickAnim moves the per-animation frame counters
 * that GetCurrentValue reads. SetAnimNo with an interpolation time blends position, rotation and
 * scale from the previous animation. Unload frees nodes, cells and animations, and destroys
 * materials only when this sprite created them.
 */
namespace solritor
{
  /// <summary>
  /// アニメーションスプライトインスタンス
  /// </summary>
  public class Sprite
  {
    #region == Public 宣言 / プロパティ / 列挙子 ========================
    /// <summary>
    /// Holds one bit per animated attribute and is used as the mask given to SetEvalAttributeFlags.
    /// All is -1, so every bit is set. The grouped members below OR their axis bits together.
    /// Update tests groups, not single axes: if any one of PosX, PosY or PosZ is set, both X and Y
    /// position are evaluated.
    /// </summary>
    public enum AttrFlag {
      Cell  = 1<<0, PosX  = 1<<1, PosY  = 1<<2, PosZ  = 1<<3,
      RotX  = 1<<4, RotY  = 1<<5, RotZ  = 1<<6, SclX  = 1<<7,
      SclY  = 1<<8, Alpha = 1<<9, Prio  = 1<<10,FlipH = 1<<11,
      FlipV =1<<12, Hide  =1<<13, Color =1<<14, Vertex=1<<15,
      PivotX=1<<16, PivotY=1<<17, AnchorX=1<<18,AnchorY=1<<19,
      SizeX =1<<20, SizeY =1<<21, ImgFlipH=1<<22,ImgFlipV=1<<23,
      UvTX  =1<<24, UvTY  =1<<25, UvRZ=1<<26,   UvSX  =1<<27,
      UvSY  =1<<28, BoundR  =1<<29, User=1<<30, None=0,
      All   = (-1),
      Pos   = PosX|PosY|PosZ,     Rot     = RotX|RotY|RotZ,
      Scl   = SclX|SclY,          Flip    = FlipH|FlipV,
      Pivot = PivotX|PivotY,      Anchor  = AnchorX|AnchorY,
      Size  = SizeX|SizeY,        ImgFlip = ImgFlipH|ImgFlipV,
      UvT   = UvTX|UvTY,          UvR     = UvRZ,
      UvS   = UvSX|UvSY,
    }

    /// <summary>
    /// Called with this sprite at the start of each Update, before any node is evaluated, so
    /// whatever it changes on the sprite takes effect in that same update.
    /// </summary>
    public delegate void CallbackDelegate( Sprite spr );

    /// <summary>
    /// 表示モード: MAT_ADD_REVERSE draws the nodes without a colour key through the additive
    /// shader instead of the plain one (status icons over battle characters).
    /// </summary>
    public enum DISP_MODE { MAT_NORMAL, MAT_ADD_REVERSE }

    #endregion
    #region == Private 定数 =============================================
    private const System.UInt16  BYTE_ORDER_MARK  = 0xFEFF;   ///< バイト順確認子
    private const System.UInt16  FORMAT_VERSION   = 0;        ///< フォーマットバージョン
    private const System.UInt32  USSHEAD_TYPE_USS = 0x44535355;///< 利用ヘッダ識別子{'U','S','S','D'}
    private const System.UInt32  UNODHEAD_TYPE    = 0x444F4E55;///< ノードヘッダ識別子{'U','N','O','D'}
    private const System.UInt32  UCELHEAD_TYPE    = 0x4C454355;///< セルヘッダ識別子{'U','C','E','L'}
    private const System.UInt32  UANMHEAD_TYPE    = 0x4D4E4155;///< アニメヘッダ識別子{'U','A','N','M'}
    #endregion
    #region == Private フィールド ========================================
    private int                 layer_;       ///< 属するレイヤー
    /// <summary>
    /// True when the materials belong to another sprite, either through LoadShare with a share
    /// source or through Clone, so Unload drops its references to them without destroying them.
    /// </summary>
    private bool                isByShare_;   ///< マテリアル共有
    private DISP_MODE           dispMode_;    ///< 表示モード

    private UnityEngine.TextAsset asset_;     ///< アセット
    private int                 assetDataSize_;///<アセットのデータ長
    private string              assetPath_;   ///< アセットパス

    private SpriteNode[]        nodes_;       ///< ノード配列
    /// <summary>
    /// Jagged by cell cluster, then by cell number inside that cluster. The Cell attribute selects
    /// one entry through the two halves of its value.
    /// </summary>
    private SpriteCell[][]      cellss_;      ///< セル配列
    /// <summary>
    /// One row per cell cluster with 1 + SpriteBlendType.MaxCount entries. Entry 0 is the material
    /// used when the node has no colour key, and entry 1 + blend type is used when it has one.
    /// </summary>
    private UnityEngine.Material[][]  materialss_;  ///< マテリアル配列
    private SpriteAnim[]        anims_;       ///< アニメ配列

    private int                 animNum_;     ///< アニメ数
    private int                 animNo_;      ///< 現在のアニメ番号
    private int                 prevAnimNo_;  ///< １つ前の再生していた番号
    /// <summary>
    /// Indexed by animation number. Each animation keeps its own position, so switching away and
    /// back resumes where it stopped unless RestartAnim is called.
    /// </summary>
    private float[]             animCurFrames_;///<アニメ毎の経過フレーム
    private bool[]              animIsLoops_; ///< アニメ毎のループ再生フラグ
    private bool[]              animIsEnds_;  ///< 非ループアニメ毎の最後まで再生したフラグ
    private int                 animIntpTime_;///< アニメ切り替え時の補間時間
    /// <summary>
    /// Counts up from 0 by the ticked frames until it reaches animIntpTime_. GetCurrentValue
    /// divides it by animIntpTime_ to get the blend rate.
    /// </summary>
    private float               animIntpCount_;/// アニメ切り替え時の補間時間用カウンタ

    private CallbackDelegate    callback_;    ///< コールバックデリゲート
    /// <summary>
    /// Defaults to All. On the first Update, and after ReevalAnim, every attribute is evaluated
    /// whatever these flags say. After that, a cleared flag leaves that attribute's last applied
    /// value in place.
    /// </summary>
    private AttrFlag            evalAttrFlags_;///<属性値評価を行うかのフラグ
    /// <summary>
    /// Stays at 0 until the first Update finishes, which is what forces the full first evaluation.
    /// ReevalAnim sets it back to 0.
    /// </summary>
    private int                 updateCount_; ///< Updateの動作回数

    private bool                isDisp_;      ///< 描画するかのフラグ
    private UnityEngine.Vector3 pos_;         ///< 位置
    private UnityEngine.Vector3 posOfs_;      ///< 位置オフセット
    private float               intervalPerIndex_;  ///< インデックス毎のＺ値の間隔
    private float               intervalPerPrio_;   ///< プライオリティ毎のＺ値の間隔
    private UnityEngine.Vector3 rot_;         ///< 回転
    private UnityEngine.Vector3 scale_;       ///< 拡大率
    private bool                isFlipH_;     ///< 左右反転フラグ
    private bool                isFlipV_;     ///< 上下反転フラグ

    /// <summary>
    /// A temporary prefab instance. It exists only while nodes are being built and is destroyed
    /// once they have been parented.
    /// </summary>
    private UnityEngine.Transform prefab_;    ///< プレハブ
    private string              prefabPath_ = string.Empty;///<プレハブパス
    #endregion
    #region == Private 関数 =============================================
    #endregion
    #region == Public メソッド ===========================================

    /// <summary>
    /// Init runs InitParam as well, so a new sprite is visible and sits at the origin with unit
    /// scale.
    /// </summary>
    public Sprite( int layer = 0 )
    {
      Init( layer );
    }
    /// <summary>
    /// The display mode must be set before loading, because ReadCellBlock reads dispMode_ when it
    /// chooses the shader for material slot 0.
    /// </summary>
    public Sprite( DISP_MODE dispMode ) : this( 0 )
    {
      dispMode_ = dispMode;
    }

    /// <summary>
    /// 削除前処理(外部から使用しないこと)
    /// </summary>
    public void PreDestroy()
    {
      Term();
    }

    /// <summary>
    /// 複製
    /// </summary>
    public Sprite Clone()
    {
      // The clone starts from a fully initialised state, and the fields below then overwrite it
      // one by one.
      Sprite clone = new Sprite(0);
      Debug.Assert( clone != null );

      clone.layer_             = this.layer_;
      // The clone points at the source's materials rather than copies of them, so it must never
      // destroy them.
      clone.isByShare_         = true;

      // The clone has no asset of its own, so IsLoaded returns false for it even though it has
      // nodes and animations.
      clone.asset_             = null;
      clone.assetDataSize_     = 0;
      clone.assetPath_         = null;

      clone.prefabPath_        = this.prefabPath_;
      // When a prefab path is set, a temporary prefab instance is created so the node clones can
      // take their display objects from it.
      if( this.prefabPath_ != string.Empty ){
        UnityEngine.Object asset =
            Pelrania.DataLoader.GetAsset<UnityEngine.Object>( prefabPath_ );
        if( asset == null ){
          Debug.Print("<color=red>solritorSprite: No Prefab="
                      +prefabPath_+"</color>");
        }else{
          prefab_ = ((UnityEngine.Object.Instantiate( asset )) as UnityEngine.GameObject).transform;
        }
      }

      if( this.nodes_ != null ){
        int nodeNum = this.nodes_.Length;
        clone.nodes_ = new SpriteNode[nodeNum];
        Debug.Assert( clone.nodes_ != null );
        for( int nodeNo = 0; nodeNo < nodeNum; nodeNo++ ){
          // The nodes are cloned first in one pass and parented in a second pass, so a parent
          // index that points to a later node still finds a node that already exists.
          clone.nodes_[nodeNo] = this.nodes_[nodeNo].Clone( prefab_ );
        }
        for( int nodeNo = 0; nodeNo < nodeNum; nodeNo++ ){
          //親子関係の設定
          DispObject dp      = clone.nodes_[nodeNo].GetDispObject();
          int        parent  = clone.nodes_[nodeNo].GetParentNodeIndex();
          if( parent >= 0 ){  //親あり
            DispObject parent_dp= clone.nodes_[parent].GetDispObject();
            dp.GetTransform().parent
                  = parent_dp.GetTransform();
          }
        }
        // Once parenting is done the prefab instance is no longer needed, and its GameObject is
        // destroyed.
        if( prefab_ ){
          UnityEngine.Object.Destroy( prefab_.gameObject );
          prefab_ = null;
        }
      }else{
        clone.nodes_ = null;
      }

      if( this.cellss_ != null ){
        int cellBlockNum = this.cellss_.Length;
        // The cell arrays are deep-copied: each cell is cloned on its own, so the clone's Unload
        // can PreDestroy its own cells without touching the source's cells.
        clone.cellss_ = new SpriteCell[cellBlockNum][];
        Debug.Assert( clone.cellss_ != null );
        for( int cellBlockNo = 0; cellBlockNo < cellBlockNum; cellBlockNo++ ){
          int cellNum = this.cellss_[cellBlockNo].Length;
          clone.cellss_[cellBlockNo] = new SpriteCell[cellNum];
          Debug.Assert( clone.cellss_[cellBlockNo] != null );
          for( int cellNo = 0; cellNo < cellNum; cellNo++ ){
            clone.cellss_[cellBlockNo][cellNo] =
                  this.cellss_[cellBlockNo][cellNo].Clone();
          }
        }
      }else{
        clone.cellss_ = null;
      }

      if( this.materialss_ != null ){
        int cellBlockNum = this.materialss_.Length;
        clone.materialss_ = new UnityEngine.Material[cellBlockNum][];
        Debug.Assert( clone.materialss_ != null );
        for( int cellBlockNo = 0; cellBlockNo < cellBlockNum; cellBlockNo++ ){
          int shaderNum = (int)SpriteBlendType.MaxCount;
          // Every row is given the fixed width 1 + MaxCount, which is the same width ReadCellBlock
          // creates. This copy depends on the source rows having that width.
          clone.materialss_[cellBlockNo] = new UnityEngine.Material[1+shaderNum];
          Debug.Assert( clone.materialss_[cellBlockNo] != null );
          for( int shaderNo = 0; shaderNo < 1+shaderNum; shaderNo++ ){
            // Only the references are copied. The materials themselves stay shared, which is why
            // isByShare_ is set to true above.
            clone.materialss_[cellBlockNo][shaderNo] =
                  this.materialss_[cellBlockNo][shaderNo];
          }
        }
      }else{
        clone.materialss_ = null;
      }

      if( this.anims_ != null ){
        int animNum = this.anims_.Length;
        clone.anims_ = new SpriteAnim[animNum];
        Debug.Assert( clone.anims_ != null );
        for( int animNo = 0; animNo < animNum; animNo++ ){
          clone.anims_[animNo] = this.anims_[animNo].Clone();
        }
      }else{
        clone.anims_ = null;
      }

      clone.animNum_           = this.animNum_;
      clone.animNo_            = this.animNo_;
      clone.prevAnimNo_        = this.prevAnimNo_;
      // The frame counters, loop flags and end flags are copied by value, so the clone continues
      // from the same frame as the source but advances on its own after that.
      if( animNum_ > 0 ){
        clone.animCurFrames_ = new float[animNum_];
        Debug.Assert( clone.animCurFrames_ != null );
        clone.animIsLoops_ = new bool[animNum_];
        Debug.Assert( clone.animIsLoops_ != null );
        clone.animIsEnds_ = new bool[animNum_];
        Debug.Assert( clone.animIsEnds_ != null );
        for( int animNo = 0; animNo < animNum_; animNo++ ){
          clone.animCurFrames_[animNo] = this.animCurFrames_[animNo];
          clone.animIsLoops_[animNo]   = this.animIsLoops_[animNo];
          clone.animIsEnds_[animNo]    = this.animIsEnds_[animNo];
        }
      }else{
        clone.animCurFrames_ = null;
        clone.animIsLoops_   = null;
        clone.animIsEnds_    = null;
      }
      clone.animIntpTime_      = this.animIntpTime_;
      clone.animIntpCount_     = this.animIntpCount_;

      // The same delegate is shared, so the callback receives the clone as its argument when the
      // clone updates.
      clone.callback_          = this.callback_;
      clone.evalAttrFlags_     = this.evalAttrFlags_;
      clone.updateCount_       = this.updateCount_;

      clone.isDisp_            = this.isDisp_;
      clone.pos_               = this.pos_;
      clone.posOfs_            = this.posOfs_;
      clone.intervalPerIndex_  = this.intervalPerIndex_;
      clone.intervalPerPrio_   = this.intervalPerPrio_;
      clone.rot_               = this.rot_;
      clone.scale_             = this.scale_;
      clone.isFlipH_           = this.isFlipH_;
      clone.isFlipV_           = this.isFlipV_;

      return clone;
    }

    /// <summary>
    /// 初期化(自動的に呼ばれる)
    /// </summary>
    private void Init( int layer )
    {
      //  メンバ変数の初期化
      layer_       = layer;
      isByShare_   = false;
      
      asset_       = null;
      assetDataSize_ = 0;
      assetPath_   = null;
      nodes_       = null;
      cellss_      = null;
      materialss_  = null;
      anims_       = null;
      animNum_     = 0;
      animNo_      = 0;
      prevAnimNo_  = -1;
      animCurFrames_ = null;
      animIsLoops_ = null;
      animIsEnds_  = null;
      animIntpTime_ = 0;
      animIntpCount_= 0;

      callback_    = null;
      evalAttrFlags_= AttrFlag.All;
      updateCount_  = 0;

      InitParam();
    }

    /// <summary>
    /// 終了(自動的に呼ばれる)
    /// </summary>
    private void Term()
    {
      Unload();
    }

    /// <summary>
    /// Does nothing until nodes exist. Otherwise it runs the callback, computes each node's
    /// transform and visual attributes from the sprite state combined with the current animation
    /// frame, pushes them into the node, and finally counts the update.
    /// </summary>
    public void Update()
    {
      if( nodes_ == null ){
        return;
      }

      //  コールバック
      if( callback_ != null ){
        callback_( this );
      }

      //  各ノードの更新
      int nodeNum = nodes_.Length;
      for( int nodeNo = 0; nodeNo < nodeNum; nodeNo++ ){
        // Once the first update has run, a hidden sprite only hides its nodes and skips all
        // attribute evaluation. The very first update still evaluates everything even when the
        // sprite is hidden, so the cached values are filled.
        if( updateCount_ > 0 && !isDisp_ ){  //  非表示
          nodes_[nodeNo].SetDisp( false, true );
        }else{
          bool is_root = ( nodes_[nodeNo].GetParentNodeIndex() < 0 );

          // This cache keeps the last evaluated values. When an evaluation flag is cleared, the
          // cached value is reused in the combination below.
          SpriteAnimValue anim = nodes_[nodeNo].GetAnimValueCache();

          //  スプライトの属性をサブ変数に計算
          UnityEngine.Vector3 spr_pos, spr_rot, spr_scale;
          // Only root nodes receive the sprite's own position, rotation and scale. Child nodes
          // start from identity because their transforms are parented under the root. Flipping is
          // applied as a negative scale, so a FlipH sprite with scale x of 2 gives -2.
          if( is_root ){
            spr_pos    = pos_;
            spr_rot    = rot_;
            spr_scale.x= (isFlipH_)?-scale_.x:scale_.x;
            spr_scale.y= (isFlipV_)?-scale_.y:scale_.y;
            spr_scale.z= scale_.z;
          }else{
            spr_pos    = UnityEngine.Vector3.zero;
            spr_rot    = UnityEngine.Vector3.zero;
            spr_scale  = UnityEngine.Vector3.one;
          }

          //  アニメ属性をサブ変数に評価
          if( updateCount_ <= 0 || ( evalAttrFlags_ & AttrFlag.Pos ) != 0 ){
            anim.pos_.x = GetCurrentValue( nodeNo, SpriteAttributeKind.PosX );
            anim.pos_.y = GetCurrentValue( nodeNo, SpriteAttributeKind.PosY );
          }
          if( updateCount_ <= 0 || ( evalAttrFlags_ & AttrFlag.Rot ) != 0 ){
            anim.rot_.z = GetCurrentValue( nodeNo, SpriteAttributeKind.RotZ );
          }
          if( updateCount_ <= 0 || ( evalAttrFlags_ & AttrFlag.Scl ) != 0 ){
            anim.scale_.x = GetCurrentValue( nodeNo,SpriteAttributeKind.SclX );
            anim.scale_.y = GetCurrentValue( nodeNo,SpriteAttributeKind.SclY );
          }

          //  スプライト属性 × アニメ属性
          spr_pos.x   += anim.pos_.x;
          spr_pos.y   += anim.pos_.y;
          spr_rot.z   += anim.rot_.z;
          spr_scale.x *= anim.scale_.x;
          spr_scale.y *= anim.scale_.y;
          // Prefab nodes fold their depth into the z position itself. Normal nodes instead pass it
          // through SetPosOffset further down.
          if( nodes_[nodeNo].GetNodeType() == SpriteNodeType.Prefab ){
            //プレハブの場合は、Z座標と配列の値を加算し、Update中に変更しない
            int node_arr_idx = nodes_[nodeNo].GetArrayIndex();
            float prio = nodes_[nodeNo].prio;                      //キャッシュ
            // While the stored prio equals this marker value, it is read from the animation once
            // and kept on the node. Later updates reuse the stored value and do not re-evaluate
            // it.
            if( prio == -123456.0f ){
              prio = GetCurrentValue( nodeNo, SpriteAttributeKind.Prio );
              nodes_[nodeNo].prio = prio;
            }

            // 親がいたら、順序を求める目的の値から親の値を引く。
            int parent = nodes_[nodeNo].GetParentNodeIndex();
            // A child's transform is already under its parent, so the parent's array index and
            // prio are subtracted. Example: with intervalPerIndex_ 0.01, a child at index 5 under
            // a parent at index 2 gets 3 × 0.01 = 0.03 of z relative to that parent.
            if( parent >= 0 ){
              node_arr_idx -= nodes_[parent].GetArrayIndex();
              prio -= nodes_[parent].prio;
            }

            spr_pos.z += posOfs_.z
                      +  intervalPerIndex_ * node_arr_idx
                      +  intervalPerPrio_ * prio;
          }

          //  ノードに属性を反映
          nodes_[nodeNo].SetPos( spr_pos );
          nodes_[nodeNo].SetRot( spr_rot );
          nodes_[nodeNo].SetScale( spr_scale );

          // The sprite-level visibility flag and the node's presence in the current animation are
          // worked out apart from each other and pushed separately near the end.
          bool eval_anim = isDisp_;
          bool exist_node_in_anim = IsNodeExistInCurrentAnim( nodeNo );
          if( nodes_[nodeNo].GetNodeType() == SpriteNodeType.Normal ){  //通常ノードなら
            //  スプライトとアニメの属性評価
            UnityEngine.Vector3 sum_pos_ofs = posOfs_;
            // Depth within the sprite is posOfs_.z + intervalPerIndex_ × array index +
            // intervalPerPrio_ × prio. Example: 0.01 × 4 + 0.1 × 2 = 0.24 is added to the offset's
            // z.
            if( updateCount_ <= 0 || ( evalAttrFlags_ & AttrFlag.Prio ) != 0 ){
              int node_arr_idx = nodes_[nodeNo].GetArrayIndex();
              float prio = GetCurrentValue( nodeNo, SpriteAttributeKind.Prio );
              sum_pos_ofs.z += ( intervalPerIndex_ * node_arr_idx
                               + intervalPerPrio_ * prio );
            }
            nodes_[nodeNo].SetPosOffset( sum_pos_ofs );

            if( updateCount_ <= 0 || ( evalAttrFlags_ & AttrFlag.Alpha ) != 0 ){
              float alpha = GetCurrentValue( nodeNo, SpriteAttributeKind.Alpha );
              nodes_[nodeNo].SetAlpha( alpha );
            }

            // A flip key counts as set whenever its value is non-zero. These per-node flips are
            // separate from the sprite-wide negative scale applied to roots.
            if( updateCount_ <= 0 || ( evalAttrFlags_ & AttrFlag.Flip ) != 0 ){
              bool is_flip_h =
                        GetCurrentValue( nodeNo,  SpriteAttributeKind.FlipH ) != 0.0f;
              bool is_flip_v =
                        GetCurrentValue( nodeNo,  SpriteAttributeKind.FlipV ) != 0.0f;

              nodes_[nodeNo].SetFlipH( is_flip_h );
              nodes_[nodeNo].SetFlipV( is_flip_v );
            }

            //  非表示属性は、他の属性値に関係なく、
            //  非表示属性を非表示の概念へ適用する。
            bool disp_by_hide_atr = true;
            // When Hide is not evaluated this update, true is passed, so the node shows again
            // unless another visibility source hides it.
            if( updateCount_ <= 0 || ( evalAttrFlags_ & AttrFlag.Hide ) != 0 ){
              bool disp_hide =
                    ( GetCurrentValue( nodeNo, SpriteAttributeKind.Hide ) != 0.0f );
              disp_by_hide_atr = !disp_hide;
            }
            nodes_[nodeNo].SetDispByHideAttribute( disp_by_hide_atr );

            //  頂点カラー属性の取得
            bool exist_vertex_attr = false;
            // Mix and white are only defaults. When the node has no colour key, exist_vertex_attr
            // stays false and material slot 0 is chosen instead.
            SpriteBlendType blendType = SpriteBlendType.Mix;
            if( updateCount_ <= 0 || ( evalAttrFlags_ & AttrFlag.Color ) != 0 ){
              UnityEngine.Color color = UnityEngine.Color.white;
              if( GetCurrentColorValue( nodeNo, ref blendType, ref color ) ){
                nodes_[nodeNo].SetVertexColor( color );
                exist_vertex_attr = true;
              }
            }

            if( updateCount_ <= 0 || ( evalAttrFlags_ & AttrFlag.Pivot ) != 0 ){
              //  UV値へ直接加算するのではなく、ピボットノードへのコールを呼ぶ
              UnityEngine.Vector2 pivot_ofs;
              pivot_ofs.x = GetCurrentValue( nodeNo,  SpriteAttributeKind.PivotX );
              pivot_ofs.y = GetCurrentValue( nodeNo,  SpriteAttributeKind.PivotY );

              nodes_[nodeNo].SetPivotOffset( pivot_ofs );
            }

            //  セルの適用
            if( updateCount_ <= 0 || ( evalAttrFlags_ & AttrFlag.Cell ) != 0 ){
              // The Cell value carries two 16-bit halves: the high half is the cluster and the low
              // half is the cell, and each is sign-extended through short. Example: 0x00010003
              // gives cluster 1 and cell 3. The default of -1 gives -1 for both halves, fails the
              // range check, and marks the node as absent from the animation.
              int cellarray_no_and_cell_no = (int)GetCurrentValue( nodeNo, SpriteAttributeKind.Cell );
              int cellarray_no = (short)( ( cellarray_no_and_cell_no >> 16 ) & 0xffff );
              int cell_no      = (short)( ( cellarray_no_and_cell_no ) & 0xffff );

              // This check reads cellss_.Length directly, so it needs the cell block to have been
              // read before any update that evaluates Cell.
              if( cellarray_no >= 0 && cellarray_no < cellss_.Length
              &&  cell_no >= 0      && cell_no      < cellss_[cellarray_no].Length
              ){
                int shader_idx = 0;
                if( exist_vertex_attr ){
                  // A node with a colour key uses the material at 1 + blend type. This matches the
                  // way ReadCellBlock fills entry i with the shader for blend type i - 1.
                  shader_idx = 1 + (int)blendType;
                }
                if( materialss_ != null && materialss_[cellarray_no] != null
                 && materialss_[cellarray_no][shader_idx] != null ){    //  マテリアルあり
                  nodes_[nodeNo].SetMaterial( materialss_[cellarray_no][shader_idx] );
                }else{                                      //  マテリアルなし
                  nodes_[nodeNo].SetMaterial( null );
                }
                if( cellss_        != null && cellss_[cellarray_no] != null
                 && cellss_[cellarray_no][cell_no] != null ){  //  セルデータあり
                  nodes_[nodeNo].SetCell( cellss_[cellarray_no][cell_no] );
                }else{                            //  セルデータなし
                  nodes_[nodeNo].SetCell( null );
                }
              }else{
                // An out-of-range cell hides the node through the same path as a node that the
                // current animation does not contain.
                exist_node_in_anim = false;
              }
            }
          }

          //  描画等に反映
          nodes_[nodeNo].SetDispBySprite( eval_anim );
          nodes_[nodeNo].SetDispByAnim( exist_node_in_anim );

          //  適用
          nodes_[nodeNo].Update();

        }
      }

      // Counted only when nodes exist. Once this passes 0, the evaluation flags start to take
      // effect.
      updateCount_++;
    }

    /// <summary>
    /// 読み込み
    /// </summary>
    public void Load( string path, string prefabPath = "" )
    {
      LoadShare( path, null, prefabPath );
    }

    /// <summary>
    /// 読み込み（共有）
    /// </summary>
    public void LoadShare( string path, Sprite shareSpr = null, string prefabPath = "" )
    {
      // Anything loaded before is released first, and the position, rotation, scale, flip and
      // visibility are reset to their defaults, so reloading does not keep the earlier transform.
      Unload();

      InitParam();

      prefabPath_ = prefabPath;
      if( prefabPath != string.Empty ){
        UnityEngine.Object asset =
            Pelrania.DataLoader.GetAsset<UnityEngine.Object>( prefabPath );
        if( asset == null ){
          Debug.Print("<color=red>solritorSprite: No Prefab="
                      +prefabPath+"</color>");
        }else{
          // The prefab instance has to exist before Read, because ReadNodeBlock passes it to every
          // node's InitDisp.
          prefab_ = ( UnityEngine.Object.Instantiate( asset ) as UnityEngine.GameObject ).transform;
        }
      }

      // When a share source is given, the materials are borrowed from it and will not be destroyed
      // by this sprite's Unload. The source must outlive this sprite's use of those materials.
      isByShare_ = (shareSpr != null);

      //  アセット読み込み
      asset_ = Pelrania.DataLoader.GetAsset<UnityEngine.TextAsset>( path );
      // When the asset cannot be found, the method returns with nothing read, and IsLoaded stays
      // false.
      if( asset_ == null ){
        return;
      }
      // The byte length is stored before Read because ReadHeader compares it with the file size
      // recorded in the header.
      assetDataSize_ = asset_.bytes.Length;
      assetPath_     = path;

      //  ストリームへ変換
      Pelrania.BinaryReader reader = new Pelrania.BinaryReader( asset_.bytes );

      //  読み込み
      Read( reader, shareSpr );
    }

    /// <summary>
    /// 解放
    /// </summary> 
    public void Unload()
    {
      animIsEnds_ = null;
      animIsLoops_= null;
      animCurFrames_   = null;
      // Once anims_ is null, GetAnimNum returns 0, so every animation accessor guarded by it falls
      // back to its default value after an unload.
      if( anims_ != null ){
        for( int i = anims_.Length-1; i >= 0; i-- ){
          if( anims_[i] != null ){
            anims_[i].PreDestroy();
            anims_[i] = null;
          }
        }
        anims_ = null;
      }
      
      if( materialss_ != null ){
        for( int i0 = materialss_.Length-1; i0 >= 0; i0-- ){
          if( materialss_[i0] != null ){
            for( int i1 = materialss_[i0].Length-1; i1 >= 0; i1-- ){
              if( materialss_[i0][i1] != null ){
                if( !isByShare_ ){
                  UnityEngine.Object.Destroy( materialss_[i0][i1] );
                }
                materialss_[i0][i1] = null;
              }
            }
            materialss_[i0] = null;
          }
        }
        materialss_ = null;
      }

      if( cellss_ != null ){
        for( int i0 = cellss_.Length-1; i0 >= 0; i0-- ){
          if( cellss_[i0] != null ){
            for( int i1 = cellss_[i0].Length-1; i1 >= 0; i1-- ){
              if( cellss_[i0][i1] != null ){
                cellss_[i0][i1].PreDestroy();
                cellss_[i0][i1] = null;
              }
            }
            cellss_[i0] = null;
          }
        }
        cellss_ = null;
      }

      if( nodes_ != null ){
        for( int i = nodes_.Length-1; i >= 0; i-- ){
          if( nodes_[i] != null ){
            nodes_[i].PreDestroy();
            nodes_[i] = null;
          }
        }
        nodes_ = null;
      }

      if( asset_ != null ){
        asset_ = null;
      }
      assetPath_ = null;
    }

    /// <summary>
    /// 読み込みが完了しているか
    /// </summary>
    public bool IsLoaded()
    {
      return (asset_ != null);
    }

    /// <summary>
    /// 属するレイヤーを取得
    /// </summary>
    public int GetLayer()
    {
      return layer_;
    }

    /// <summary>
    /// アニメ番号設定
    /// </summary>
    public void SetAnimNo( int animNo )             { SetAnimNo( animNo, 0 );             }
    /// <summary>
    /// Remembers the animation that was playing so that GetCurrentValue can blend from it over
    /// animIntpTime_ frames. The new animation keeps its own stored frame. A value of -1, as given
    /// by a name that was not found, makes all animation lookups return their defaults.
    /// </summary>
    public void SetAnimNo( int animNo, int animIntpTime )   {
      prevAnimNo_    = animNo_;
      animNo_        = animNo;
      animIntpTime_  = animIntpTime;
      animIntpCount_ = 0.0f;
    }
    public void SetAnimNo( string animName )        { SetAnimNo( animName, 0 );           }
    public void SetAnimNo( string animName, int animIntpTime )
    {
      SetAnimNo( SearchAnimNoByName( animName ), animIntpTime );
    }

    /// <summary>
    /// アニメ番号の取得
    /// </summary>
    public int GetAnimNo()        { return animNo_; }

    /// <summary>
    /// アニメ数を取得
    /// </summary>
    public int GetAnimNum()
    {
      return (anims_!=null)?animNum_:0;
    }

    /// <summary>
    /// 名前からアニメの番号を検索
    /// </summary>
    public int SearchAnimNoByName( string animName )
    {
      // Returns the first animation whose name matches exactly, or -1 when no animation matches or
      // nothing is loaded.
      int anim_num = GetAnimNum();
      for( int anim_no = 0; anim_no < anim_num; anim_no++ ){
        if( anims_[anim_no] != null && anims_[anim_no].Name == animName ){
          return anim_no;
        }
      }
      return -1;
    }

    /// <summary>
    /// アニメの経過フレーム値を0に戻す（再始動させる）
    /// </summary>
    public void RestartAnim()
    {
      // Only the current animation is reset. The other animations keep their counters.
      if( animNo_ >= 0 && animNo_ < GetAnimNum() ){
        animCurFrames_[animNo_] = 0.0f;
        animIsEnds_[animNo_] = false;
      }
    }

    /// <summary>
    /// アニメカウンタを進める
    /// </summary>
    public void TickAnim( float frame = 1, bool isWithoutIntp = false )
    {
      if( animNo_ >= 0 && animNo_ < GetAnimNum() ){
        animCurFrames_[animNo_] += frame;
        if( frame > 0.0f ){
          if( animCurFrames_[animNo_] >= anims_[animNo_].FrameCount ){
            if( animIsLoops_[animNo_] ){
              // A while loop is used rather than one subtraction so that a step larger than the
              // animation, such as 65 frames on a 30-frame animation, still lands at 5.
              while( animCurFrames_[animNo_] >= anims_[animNo_].FrameCount ){
                animCurFrames_[animNo_] -= anims_[animNo_].FrameCount;
              }
            }else{
              animCurFrames_[animNo_] = anims_[animNo_].FrameCount;
              animIsEnds_[animNo_] = true;
            }
          }
        }else if( frame < 0.0f ){
          if( animCurFrames_[animNo_] < 0.0f ){
            if( animIsLoops_[animNo_] ){
              while( animCurFrames_[animNo_] < 0.0f ){
                animCurFrames_[animNo_] += anims_[animNo_].FrameCount;
              }
            }else{
              animCurFrames_[animNo_] = 0.0f;
              animIsEnds_[animNo_] = true;
            }
          }
        }
        if( !isWithoutIntp ){
          // The blend only advances while one is active. Once the counter reaches animIntpTime_,
          // GetCurrentValue stops blending from the previous animation.
          if( animIntpTime_ > 0 && animIntpCount_ < animIntpTime_ ){
            animIntpCount_ += frame;
            if( animIntpCount_ > animIntpTime_ ){
              animIntpCount_ = animIntpTime_;
            }
          }
        }
      }
    }

    /// <summary>
    /// アニメカウンタの現在のフレーム値を取得
    /// </summary>
    public float GetAnimCurrentFrame()
    {
      if( animNo_ >= 0 && animNo_ < GetAnimNum() ){
        return animCurFrames_[animNo_];
      }
      return 0.0f;
    }

    /// <summary>
    /// アニメカウンタの現在のフレーム値を設定
    /// </summary>
    public void SetAnimCurrentFrame( float frame )
    {
      // The value is stored as given, without wrapping or clamping. Values outside 0 to FrameCount
      // are only brought back into range by the next TickAnim that moves in that direction.
      if( animNo_ >= 0 && animNo_ < GetAnimNum() ){
        animCurFrames_[animNo_] = frame;
      }
    }

    /// <summary>
    /// アニメの終了フレームを取得
    /// </summary>
    public int GetAnimFrame()
    {
      if( animNo_ >= 0 && animNo_ < GetAnimNum() ){
        return anims_[animNo_].FrameCount;
      }
      return 0;
    }

    /// <summary>
    /// アニメのループフラグの設定
    /// </summary>
    public void SetAnimLoop( bool isLoop )
    {
      if( animNo_ >= 0 && animNo_ < GetAnimNum() ){
        animIsLoops_[animNo_] = isLoop;
      }
    }
    public bool IsAnimLoop()
    {
      if( animNo_ >= 0 && animNo_ < GetAnimNum() ){
        return animIsLoops_[animNo_];
      }
      return false;
    }

    /// <summary>
    /// アニメの終了状態取得
    /// </summary>
    public bool IsAnimEnd()
    {
      // Can only turn true for a non-looping animation that has reached either end. RestartAnim
      // clears it.
      if( animNo_ >= 0 && animNo_ < GetAnimNum() ){
        return animIsEnds_[animNo_];
      }
      return false;
    }

    /// <summary>
    /// 更新前処理のコールバック設定
    /// </summary>
    public void SetCallback( CallbackDelegate callback )
    {
      callback_ = callback;
    }

    // コールバックをリセット
    public void ResetCallback()
    {
      callback_ = null;
    }

    /// <summary>
    /// 属性値の評価を行うかのビットフラグを設定
    /// </summary>
    public void SetEvalAttributeFlags( AttrFlag attrFlags )
    {
      // Takes effect from the next update after the first one. ReevalAnim forces one full
      // evaluation whatever the mask holds.
      evalAttrFlags_ = attrFlags;
    }
    public AttrFlag GetEvalAttributeFlags()
    {
      return evalAttrFlags_;
    }
    public void ReevalAnim()
    {
      // Setting the counter back to 0 makes the next Update evaluate every attribute as if it were
      // the first update.
      updateCount_ = 0;
    }

    /// <summary>
    /// スプライト非表示/表示
    /// </summary>
    public void SetDisp( bool isDisp )   { SetDisp( isDisp, false ); }
    /// <summary>
    /// With isImmediately set, a full Update runs at once. That also calls the callback and
    /// advances updateCount_, just like a normal frame.
    /// </summary>
    public void SetDisp( bool isDisp, bool isImmediately )
    {
      isDisp_ = isDisp;
      if( isImmediately ){
        Update();
      }
    }
    public bool IsDisp()  { return isDisp_; }

    /// <summary>
    /// 座標設定
    /// </summary>
    public void SetPos( UnityEngine.Vector3 pos ) { pos_ = pos; }
    public UnityEngine.Vector3 GetPos()        { return pos_; }

    /// <summary>
    /// 座標オフセット設定
    /// </summary>
    public void SetPosOffset( UnityEngine.Vector3 posOfs ) { posOfs_ = posOfs; }
    public UnityEngine.Vector3 GetPosOffset()    { return posOfs_; }

    /// <summary>
    /// Z座標間隔設定（インデックスごと）
    /// </summary>
    public void SetPosZIntervalPerIndex( float interval ){ intervalPerIndex_ = interval; }
    public float GetPosZIntervalPerIndex()              { return intervalPerIndex_; }

    /// <summary>
    /// Z座標間隔設定（プライオリティごと）
    /// </summary>
    public void SetPosZIntervalPerPriority( float interval ){ intervalPerPrio_ = interval; }
    public float GetPosZIntervalPerPriority()                { return intervalPerPrio_; }

    /// <summary>
    /// 回転角度設定
    /// </summary>
    public void SetRot( UnityEngine.Vector3 rot ) { rot_ = rot; }
    public UnityEngine.Vector3 GetRot() { return rot_; }

    /// <summary>
    /// 拡大率設定
    /// </summary>
    public void SetScale( UnityEngine.Vector3 scale ) { scale_ = scale; }
    public UnityEngine.Vector3 GetScale() { return scale_; }

    /// <summary>
    /// 左右反転設定
    /// </summary>
    public void SetFlipH( bool isFlipH ) { isFlipH_ = isFlipH; }
    public bool IsFlipH() { return isFlipH_; }

    /// <summary>
    /// 上下反転設定
    /// </summary>
    public void SetFlipV( bool isFlipV ) { isFlipV_ = isFlipV; }
    public bool IsFlipV() { return isFlipV_; }

    /// <summary>
    /// 頂点カラー設定（スプライト全体）
    /// </summary>
    public void SetVertexColor( UnityEngine.Color vtxColor )
    {
      if( nodes_ == null ){
        return;
      }
      int node_num = nodes_.Length;
      // The colour is written straight into each node. Update can overwrite it later when a node's
      // colour key is evaluated.
      for( int i = 0; i < node_num; i++ ){
        SetNodeVertexColorImpl( i, vtxColor, false );
      }
    }

    /// <summary>
    /// 頂点アルファ設定（スプライト全体）
    /// </summary>
    public void SetVertexAlpha( float vtxAlpha )
    {
      if( nodes_ == null ){
        return;
      }
      int node_num = nodes_.Length;
      for( int i = 0; i < node_num; i++ ){
        SetNodeVertexAlphaImpl( i, vtxAlpha, false );
      }
    }

    /// <summary>
    /// UVマージン設定（スプライト全体）
    /// </summary>
    public void SetUvMargin( float uvMargin )
    {
      if( nodes_ == null ){
        return;
      }
      int node_num = nodes_.Length;
      for( int i = 0; i < node_num; i++ ){
        SetNodeUvMarginImpl( i, uvMargin, false );
      }
    }

    /// <summary>
    /// コライダーの追加（スプライト全体）
    /// </summary>
    public void AddCollider()
    {
      if( nodes_ == null ){
        return;
      }
      int node_num = nodes_.Length;
      for( int i = 0; i < node_num; i++ ){
        AddNodeColliderImpl( i, false );
      }
    }

    /// <summary>
    /// コライダーの削除（スプライト全体）
    /// </summary>
    public void DeleteCollider()
    {
      if( nodes_ == null ){
        return;
      }
      int node_num = nodes_.Length;
      for( int i = 0; i < node_num; i++ ){
        DeleteNodeColliderImpl( i, false );
      }
    }

    /// <summary>
    /// コライダーの検索（スプライト全体）
    /// </summary>
    public UnityEngine.MeshCollider[] GetColliderList()
    {
      if( nodes_ == null ){
        return null;
      }
      System.Collections.Generic.List<UnityEngine.MeshCollider> list
                    = new System.Collections.Generic.List<UnityEngine.MeshCollider>();
      int node_num = nodes_.Length;
      for( int i = 0; i < node_num; i++ ){
        UnityEngine.MeshCollider col = nodes_[i].GetCollider();
        if( col != null ){
          list.Add( col );
        }
      }
      if( list.Count > 0 ){
        UnityEngine.MeshCollider[] cols = new UnityEngine.MeshCollider[ list.Count ];
        Debug.Assert( cols != null );
        for( int i = 0; i < list.Count; i++ ){
          cols[i] = list[i];
        }
        return cols;
      }
      return null;
    }

    /// <summary>
    /// 親GameObjectの設定（スプライト全体の根に設定）
    /// </summary>
    public void SetParentGameObject( UnityEngine.GameObject parentObj )
    {
      if( nodes_ == null ){
        return;
      }
      int layer = 0;
      if( parentObj != null ){
        layer = parentObj.layer;
      }
      int node_num = nodes_.Length;
      for( int i = 0; i < node_num; i++ ){
        bool is_root = (nodes_[i].GetParentNodeIndex() < 0);
        DispObject dp = nodes_[i].GetDispObject();
        if( is_root ){
          dp.GetTransform().parent = (parentObj != null)?parentObj.transform:null;
        }
        dp.GetGameObject().layer = layer;
      }
    }

    /// <summary>
    /// DispObjectの検索
    /// </summary>
    public DispObject FindDispObject( string name )
    {
      if( nodes_ == null ){
        return null;
      }
      int node_num = nodes_.Length;
      for( int i = 0; i < node_num; i++ ){
        DispObject dp = nodes_[i].GetDispObject();
        UnityEngine.GameObject go = dp.GetGameObject();
        if( go.name.Equals( name ) ){
          return dp;
        }
      }
      return null;
    }

    /// <summary>
    /// GameObjectの検索
    /// </summary>
    public UnityEngine.GameObject FindGameObject( string name )
    {
      DispObject dp = FindDispObject( name );
      if( dp != null ){
        return dp.GetGameObject();
      }
      return null;
    }

    /// <summary>
    /// ノードのアニメ値取得（名前指定）
    /// </summary>
    public float GetNodeAttributeCurrentValue( string name, SpriteAttributeKind attrKind )
    {
      int node_no = FindNodeIndex( name );
      if( node_no >= 0 ){
        // Evaluates the attribute for the current frame, including any blend from the previous
        // animation. An unknown name gives 0, not the attribute's own default.
        return GetCurrentValue( node_no, attrKind );
      }
      return 0.0f;
    }

    /// <summary>
    /// ノードの非表示/表示（名前指定）
    /// </summary>
    public void SetNodeDisp( string name, bool isDisp )
                                { SetNodeDisp( name, isDisp, false ); }
    public void SetNodeDisp( string name, bool isDisp, bool isRecursive )
    {
      SetNodeDispImpl( FindNodeIndex( name ), isDisp, isRecursive );
    }

    /// <summary>
    /// ノードの頂点カラー設定（名前指定）
    /// </summary>
    public void SetNodeVertexColor( string name, UnityEngine.Color vtxColor )
                                { SetNodeVertexColor( name, vtxColor, false );     }
    public void SetNodeVertexColor( string name, UnityEngine.Color vtxColor, bool isRecursive )
    {
      SetNodeVertexColorImpl( FindNodeIndex( name ), vtxColor, isRecursive );
    }

    /// <summary>
    /// ノードの頂点アルファ設定（名前指定）
    /// </summary>
    public void SetNodeVertexAlpha( string name, float vtxAlpha )
                                { SetNodeVertexAlpha( name, vtxAlpha, false );     }
    public void SetNodeVertexAlpha( string name, float vtxAlpha, bool isRecursive )
    {
      SetNodeVertexAlphaImpl( FindNodeIndex( name ), vtxAlpha, isRecursive );
    }

    /// <summary>
    /// ノードのUVマージン設定（名前指定）
    /// </summary>
    public void SetNodeUvMargin( string name, float uvMargin )
                                { SetNodeUvMargin( name, uvMargin, false );        }
    public void SetNodeUvMargin( string name, float uvMargin, bool isRecursive )
    {
      SetNodeUvMarginImpl( FindNodeIndex( name ), uvMargin, isRecursive );
    }

    /// <summary>
    /// ノードのコライダーの追加（名前指定）
    /// </summary>
    public void AddNodeCollider( string name )  { AddNodeCollider( name, false ); }
    public void AddNodeCollider( string name, bool isRecursive )
    {
      AddNodeColliderImpl( FindNodeIndex( name ), isRecursive );
    }

    /// <summary>
    /// ノードのコライダーの削除（名前指定）
    /// </summary>
    public void DeleteNodeCollider( string name ) { DeleteNodeCollider( name, false ); }
    public void DeleteNodeCollider( string name, bool isRecursive )
    {
      DeleteNodeColliderImpl( FindNodeIndex( name ), isRecursive );
    }

    /// <summary>
    /// ノードのコライダーの検索（名前指定）
    /// </summary>
    public UnityEngine.MeshCollider GetNodeCollider( string name )
    {
      return GetNodeColliderImpl( FindNodeIndex( name ) );
    }
    #endregion
    #region == Private メソッド ==========================================

    /// <summary>
    /// ノードの非表示/表示（番号指定）
    /// </summary>
    private void SetNodeDispImpl( int nodeIndex, bool isDisp, bool isRecursive )
    {
      if( nodes_ == null ){
        return;
      }
      if( nodeIndex < 0 || nodeIndex >= nodes_.Length ){
        return;
      }
      nodes_[nodeIndex].SetDispByIndividual( isDisp );
      if( isRecursive ){
        int node_num = nodes_.Length;
        for( int i = 0; i < node_num; i++ ){
          if( nodes_[i].GetParentNodeIndex() == nodeIndex ){
            SetNodeDispImpl( i, isDisp, isRecursive );
          }
        }
      }
    }

    /// <summary>
    /// ノードの頂点カラー設定（番号指定）
    /// </summary>
    private void SetNodeVertexColorImpl( int nodeIndex,
                                                        UnityEngine.Color vtxColor,
                                                        bool isRecursive )
    {
      if( nodes_ == null ){
        return;
      }
      if( nodeIndex < 0 || nodeIndex >= nodes_.Length ){
        return;
      }
      nodes_[nodeIndex].SetVertexColor( vtxColor );
      if( isRecursive ){
        int node_num = nodes_.Length;
        for( int i = 0; i < node_num; i++ ){
          if( nodes_[i].GetParentNodeIndex() == nodeIndex ){
            SetNodeVertexColorImpl( i, vtxColor, isRecursive );
          }
        }
      }
    }

    /// <summary>
    /// ノードの頂点アルファ設定（番号指定）
    /// </summary>
    private void SetNodeVertexAlphaImpl( int nodeIndex, float vtxAlpha, bool isRecursive )
    {
      if( nodes_ == null ){
        return;
      }
      if( nodeIndex < 0 || nodeIndex >= nodes_.Length ){
        return;
      }
      nodes_[nodeIndex].SetVertexAlpha( vtxAlpha );
      if( isRecursive ){
        int node_num = nodes_.Length;
        for( int i = 0; i < node_num; i++ ){
          if( nodes_[i].GetParentNodeIndex() == nodeIndex ){
            SetNodeVertexAlphaImpl( i, vtxAlpha, isRecursive );
          }
        }
      }
    }

    /// <summary>
    /// ノードのUVマージン設定（番号指定）
    /// </summary>
    private void SetNodeUvMarginImpl( int nodeIndex, float uvMargin, bool isRecursive )
    {
      if( nodes_ == null ){
        return;
      }
      if( nodeIndex < 0 || nodeIndex >= nodes_.Length ){
        return;
      }
      nodes_[nodeIndex].SetUvMargin( uvMargin );
      if( isRecursive ){
        int node_num = nodes_.Length;
        for( int i = 0; i < node_num; i++ ){
          if( nodes_[i].GetParentNodeIndex() == nodeIndex ){
            SetNodeUvMarginImpl( i, uvMargin, isRecursive );
          }
        }
      }
    }

    /// <summary>
    /// ノードのコライダーの追加（番号指定）
    /// </summary>
    private void AddNodeColliderImpl( int nodeIndex, bool isRecursive )
    {
      if( nodes_ == null ){
        return;
      }
      if( nodeIndex < 0 || nodeIndex >= nodes_.Length ){
        return;
      }
      nodes_[nodeIndex].AddCollider();
      if( isRecursive ){
        int node_num = nodes_.Length;
        for( int i = 0; i < node_num; i++ ){
          if( nodes_[i].GetParentNodeIndex() == nodeIndex ){
            AddNodeColliderImpl( i, isRecursive );
          }
        }
      }
    }

    /// <summary>
    /// ノードのコライダーの削除（番号指定）
    /// </summary>
    private void DeleteNodeColliderImpl( int nodeIndex, bool isRecursive )
    {
      if( nodes_ == null ){
        return;
      }
      if( nodeIndex < 0 || nodeIndex >= nodes_.Length ){
        return;
      }
      nodes_[nodeIndex].DeleteCollider();
      if( isRecursive ){
        int node_num = nodes_.Length;
        for( int i = 0; i < node_num; i++ ){
          if( nodes_[i].GetParentNodeIndex() == nodeIndex ){
            DeleteNodeColliderImpl( i, isRecursive );
          }
        }
      }
    }

    /// <summary>
    /// ノードのコライダーの検索（番号指定）
    /// </summary>
    private UnityEngine.MeshCollider GetNodeColliderImpl( int nodeIndex )
    {
      if( nodes_ == null ){
        return null;
      }
      if( nodeIndex < 0 || nodeIndex >= nodes_.Length ){
        return null;
      }
      return nodes_[nodeIndex].GetCollider();
    }

    /// <summary>
    /// Finds the index of a node by the name of its GameObject, which is the same lookup
    /// FindDispObject uses. Returns -1 when there is no match.
    /// </summary>
    private int FindNodeIndex( string name )
    {
      if( nodes_ == null ){
        return -1;
      }
      int node_num = nodes_.Length;
      for( int i = 0; i < node_num; i++ ){
        DispObject dp = nodes_[i].GetDispObject();
        UnityEngine.GameObject go = dp.GetGameObject();
        if( go.name.Equals( name ) ){
          return i;
        }
      }
      return -1;
    }

    /// <summary>
    /// マテリアルの配列の数
    /// </summary>
    private int GetMaterialNum()
    {
      if( materialss_ != null ){
        return materialss_.Length;
      }
      return 0;
    }

    /// <summary>
    /// マテリアルの取得
    /// </summary>
    private UnityEngine.Material GetMaterial( int textureIndex, int shaderIndex )
    {
      if( materialss_ != null ){
        if( materialss_[textureIndex] != null ){
          return materialss_[textureIndex][shaderIndex];
        }else{
          return null;
        }
      }else{
        return null;
      }
    }

    
    /// <summary>
    /// サブ初期化（固定）
    /// </summary>
    private void InitParam()
    {
      isDisp_ = true;
      pos_ = UnityEngine.Vector3.zero;
      posOfs_ = UnityEngine.Vector3.zero;
      intervalPerIndex_ = 0.0f;
      intervalPerPrio_ = 0.0f;
      rot_ = UnityEngine.Vector3.zero;
      scale_ = UnityEngine.Vector3.one;
      isFlipH_ = false;
      isFlipV_ = false;
    }

    /// <summary>
    /// 読み込み
    /// </summary>
    private bool Read( Pelrania.BinaryReader reader, solritor.Sprite shareSpr )
    {
      if( !ReadHeader( reader ) ){
        return false;
      }
      if( !ReadNodeBlock( reader ) ){
        return false;
      }
      if( !ReadCellBlock( reader, shareSpr ) ){
        return false;
      }
      if( !ReadAnimBlock( reader ) ){
        return false;
      }
      return true;
    }

    /// <summary>
    /// ヘッダ情報を読み込み
    /// </summary>
    private bool ReadHeader( Pelrania.BinaryReader reader )
    {
      // The six fields read here take 4 + 2 + 2 + 4 + 2 + 2 = 16 bytes, the same length that
      // use_head_len is required to have.
      uint   head_type    = reader.ReadU32();
      ushort bom          = reader.ReadU16();
      ushort version      = reader.ReadU16();
      uint   file_size    = reader.ReadU32();
      ushort use_head_len = reader.ReadU16();
      ushort use_bitsize  = reader.ReadU16();

      // ヘッダの検査
      if( head_type != USSHEAD_TYPE_USS ){
        return false;
      }
      // バイトオーダーの検査
      if( bom != BYTE_ORDER_MARK ){
        return false;
      }
      // フォーマットバージョンの検査
      if( version != FORMAT_VERSION ){
        return false;
      }
      // ファイルサイズの計算値と比較
      if( file_size != assetDataSize_ ){
        return false;
      }
      // 利用ヘッダ長の検査
      if( use_head_len != 16 ){
        return false;
      }
      // 利用ビットサイズの検査
      if( use_bitsize != 3 ){
        return false;
      }
      return true;
    }

    /// <summary>
    /// ノード情報を読み込み
    /// </summary>
    private bool ReadNodeBlock( Pelrania.BinaryReader reader )
    {
      // Node records are found through offsets measured from this block start. The reader jumps to
      // each record instead of reading them one after another.
      long  pos           = reader.GetPosition();

      uint  head_type     = reader.ReadU32();
      reader.ReadU32();     // ファイルサイズ
      uint  node_num      = reader.ReadU32();

      if( head_type != UNODHEAD_TYPE ){
        return false;
      }

      uint[]  nodeDataOfss  = new uint [node_num];
      for( int i = 0; i < node_num; i++ ){
        nodeDataOfss[i] = reader.ReadU32();        //　ofs_of_each_node_1
      }

      nodes_ = new SpriteNode[node_num];
      Debug.Assert( nodes_ != null );

      for( int i = 0; i < node_num; i++ ){
        reader.SetPosition( pos + nodeDataOfss[i] );

        int            parent_idx = reader.ReadS32();
        int            arr_idx    = reader.ReadS32();

        // The node type takes one byte, and the three reads after it skip the rest of a 4-byte
        // group so that the name string starts where the format expects it.
        SpriteNodeType nodeType   = (SpriteNodeType)reader.ReadS8();
        reader.ReadS8();
        reader.ReadS8();
        reader.ReadS8();

        string name = reader.ReadStringData();
        // Aligning after the name moves the reader to the next 4-byte boundary, which is where the
        // fixed-width reads that follow expect to be.
        reader.SeekToAlignment(4);

        nodes_[i] = new SpriteNode();
        nodes_[i].InitDisp( name, parent_idx, arr_idx, nodeType, layer_, prefab_ );
      }


      // Parenting happens only after every node exists, so a parent index may refer to a node
      // later in the array.
      for( int i = 0; i < node_num; i++ ){
        //親子関係の設定
        DispObject dp      = nodes_[i].GetDispObject();
        int        parent  = nodes_[i].GetParentNodeIndex();
        if( parent >= 0 ){  //親あり
          DispObject parent_dp= nodes_[parent].GetDispObject();
          dp.GetTransform().parent = parent_dp.GetTransform();
        }
      }

      // The temporary prefab instance is needed only by InitDisp and is removed here, after every
      // node has been built.
      if( prefab_ ){
        UnityEngine.Object.Destroy( prefab_.gameObject );
        prefab_ = null;
      }
      return true;
    }

    /// <summary>
    /// セル情報を読み込み
    /// </summary>
    private bool ReadCellBlock( Pelrania.BinaryReader reader, solritor.Sprite shareSpr )
    {
      long  pos           = reader.GetPosition();

      uint  head_type     = reader.ReadU32();
      uint  file_size     = reader.ReadU32();
      // A sprite that uses a prefab does not build cells or materials. The rest of the block is
      // skipped by seeking past the 8 header bytes already read, so the animation block is read
      // from the right place.
      if( prefabPath_ != string.Empty ){
        reader.Seek( (int)(file_size - (4+4)) );
        return true;
      }

      int   cluster_num   = (int)reader.ReadU32();


      if( head_type != UCELHEAD_TYPE ){
        return false;
      }

      // In share mode the cluster count must equal the number of material rows in the source
      // sprite, since the materials are borrowed by cluster index.
      if( shareSpr != null )
      {
        int mat_num = shareSpr.GetMaterialNum();
        Debug.Assert( cluster_num == mat_num );
        if( cluster_num != mat_num ){
          return false;
        }
      }

      uint[] cellList_ofss = new uint [cluster_num];
      for( int i = 0; i < cluster_num; i++ ){
        cellList_ofss[i] = reader.ReadU32();      //  ofs_of_each_cellListCluster_1
      }

      cellss_      = new SpriteCell[cluster_num][];
      Debug.Assert( cellss_ != null );

      materialss_ = new UnityEngine.Material[cluster_num][];
      Debug.Assert( materialss_ != null );

      for( int cluster_idx = 0; cluster_idx < cluster_num; cluster_idx++ ){
        reader.SetPosition( pos + cellList_ofss[cluster_idx] );

        int cell_num = (int)reader.ReadU32();
        string mat_name = reader.ReadStringData();
        reader.SeekToAlignment(4);

        cellss_[cluster_idx] = new SpriteCell[cell_num];
        Debug.Assert( cellss_[cluster_idx] != null );

        // Each cell record holds, in order, a position, a size and a pivot as float pairs, and
        // then an int in which any non-zero value means the cell is stored rotated.
        for( int cell_idx = 0; cell_idx < cell_num; cell_idx++ ){
          cellss_[cluster_idx][cell_idx] = new SpriteCell();
          Debug.Assert( cellss_[cluster_idx][cell_idx] != null );

          UnityEngine.Vector2 cell_pos;
          cell_pos.x = reader.ReadFloat();
          cell_pos.y = reader.ReadFloat();

          UnityEngine.Vector2 size;
          size.x = reader.ReadFloat();
          size.y = reader.ReadFloat();

          UnityEngine.Vector2 pivot;
          pivot.x = reader.ReadFloat();
          pivot.y = reader.ReadFloat();

          int is_rot     = reader.ReadS32();

          cellss_[cluster_idx][cell_idx].Pos    = cell_pos;
          cellss_[cluster_idx][cell_idx].Size   = size;
          cellss_[cluster_idx][cell_idx].Pivot  = pivot;
          cellss_[cluster_idx][cell_idx].IsRotated = (is_rot != 0);
        }

        //パスを得る（末尾の.pngを削除 + パス^画像名）
        int piii = mat_name.LastIndexOf(".png");
        if( piii >= 0 ){
          mat_name = mat_name.Substring( 0, piii );
        }
        string path = assetPath_;
        int iii = path.LastIndexOf( "/" );
        if( iii >= 0 ){
          path = path.Substring( 0, iii +1 );
        }
        path += mat_name;

        materialss_[cluster_idx] = new UnityEngine.Material[ 1+(int)SpriteBlendType.MaxCount ];
        Debug.Assert( materialss_[cluster_idx] != null );
        for( int i = 0;i < 1+(int)SpriteBlendType.MaxCount; i++ ){
          // Shared sprites take the source's material object for each slot and create no materials
          // of their own.
          if( shareSpr != null ){
            materialss_[cluster_idx][i] = shareSpr.GetMaterial( cluster_idx, i );
          }else{
            UnityEngine.Material mat;
            // Slot 0 is for nodes with no colour key. MAT_ADD_REVERSE makes those nodes use the
            // additive shader instead of the plain one.
            if( i == 0 ){
              mat = new UnityEngine.Material( UnityEngine.Shader.Find(dispMode_ == DISP_MODE.MAT_ADD_REVERSE ? "Custom/TransTex_VtxColor_Add" : "Custom/TransTex_VtxColor") );
            }else{
              // Slot i gets the shader for blend type i - 1, which matches the 1 + blendType
              // lookup in Update. Unknown values fall back to the Mix shader.
              switch((SpriteBlendType)(i-1)){
              case SpriteBlendType.Mix:
              default:
                mat = new UnityEngine.Material( UnityEngine.Shader.Find("Custom/TransTex_VtxColor_Mix") );
                break;
              case SpriteBlendType.Mul:
                mat = new UnityEngine.Material( UnityEngine.Shader.Find("Custom/TransTex_VtxColor_Mul") );
                break;
              case SpriteBlendType.Add:
                mat = new UnityEngine.Material( UnityEngine.Shader.Find("Custom/TransTex_VtxColor_Add") );
                break;
              case SpriteBlendType.Sub:
                mat = new UnityEngine.Material( UnityEngine.Shader.Find("Custom/TransTex_VtxColor_Sub") );
                break;
              }
            }
            mat.color = UnityEngine.Color.white;
            // All slots of one cluster share the same texture asset, and clamp wrapping with
            // bilinear filtering is set on that texture.
            mat.mainTexture = (UnityEngine.Texture)Pelrania.DataLoader.GetAsset<UnityEngine.Texture2D>( path );
            mat.mainTexture.wrapMode     = UnityEngine.TextureWrapMode.Clamp;
            mat.mainTexture.filterMode   = UnityEngine.FilterMode.Bilinear;
            materialss_[cluster_idx][i] = mat;
          }
        }
      }
      return true;
    }

    /// <summary>
    /// アニメ情報を読み込み
    /// </summary>
    private bool ReadAnimBlock( Pelrania.BinaryReader reader )
    {
      // Offsets to animations, animation nodes, attributes and keys are all measured from this
      // block start, so the reader can jump at each level of nesting.
      long  pos         = reader.GetPosition();

      uint  head_type   = reader.ReadU32();
      reader.ReadU32();     // ファイルサイズ
      uint  anim_num    = reader.ReadU32();

      if( head_type != UANMHEAD_TYPE ){
        return false;
      }

      uint[]  animData_ofss = new uint [anim_num];
      for( int i = 0; i < anim_num; i++ ){
        animData_ofss[i] = reader.ReadU32();       // ofs_of_each_anim_1
      }

      anims_       = new SpriteAnim[anim_num];
      Debug.Assert( anims_ != null );
      animCurFrames_ = new float[anim_num];
      Debug.Assert( animCurFrames_ != null );
      animIsLoops_= new bool[anim_num];
      Debug.Assert( animIsLoops_ != null );
      animIsEnds_= new bool[anim_num];
      Debug.Assert( animIsEnds_ != null );
      // Every animation starts at frame 0, set to loop, and not ended. SetAnimLoop changes the
      // loop setting for the current animation.
      for( int i = 0; i < anim_num; i++ ){
        animCurFrames_[i] = 0.0f;
        animIsLoops_[i] = true;
        animIsEnds_[i] = false;
      }
      animNum_     = (int)anim_num;
      for( int anim_idx = 0; anim_idx < anim_num; anim_idx++ )
      {
        reader.SetPosition( pos + animData_ofss[anim_idx] );

        // Of the three ints read in this part of the record, only the middle one, the frame count,
        // is kept.
        reader.ReadS32();
        int  frame_count = reader.ReadS32();
        reader.ReadS32();
        UnityEngine.Vector2 canvas_size;
        canvas_size.x = reader.ReadFloat();
        canvas_size.y = reader.ReadFloat();
        UnityEngine.Vector2 pivot;
        pivot.x = reader.ReadFloat();
        pivot.y = reader.ReadFloat();
        uint  anim_node_num_2 = reader.ReadU32();
        string  name = reader.ReadStringData();
        reader.SeekToAlignment(4);

        anims_[anim_idx]                = new SpriteAnim();
        anims_[anim_idx].FrameCount     = frame_count;
        anims_[anim_idx].CanvasSize     = canvas_size;
        anims_[anim_idx].Pivot          = pivot;
        anims_[anim_idx].Name           = name;
        anims_[anim_idx].NodeNum        = (int)anim_node_num_2;

        uint[]  animNodeData_ofss = new uint [anim_node_num_2];
        for( int i = 0; i < anim_node_num_2; i++ ){
          animNodeData_ofss[i] = reader.ReadU32();   // ofs_of_each_animNode_1
        }

        SpriteAnimNode[] animNodes = new SpriteAnimNode[(int)anim_node_num_2];
        Debug.Assert( animNodes != null );
        anims_[anim_idx].AnimNodes = animNodes;

        for( int anim_node_idx = 0; anim_node_idx < anim_node_num_2; anim_node_idx++ ){
          reader.SetPosition( pos + animNodeData_ofss[anim_node_idx] );

          int   node_no  = reader.ReadS32();
          int   attr_num = (int)reader.ReadU32();

          animNodes[anim_node_idx] = new SpriteAnimNode();
          animNodes[anim_node_idx].NodeIndex = node_no;
          animNodes[anim_node_idx].AttrNum = attr_num;

          uint[]  attr_ofss = new uint [attr_num];
          for( int i = 0; i < attr_num; i++ ){
            attr_ofss[i] = reader.ReadU32();         // ofs_of_each_attribute_1
          }

          SpriteAnimAttr[] animAttrs = new SpriteAnimAttr[attr_num];
          Debug.Assert( animAttrs != null );
          animNodes[anim_node_idx].AnimAttrs = animAttrs;

          // Maps each attribute kind to its position in animAttrs, with -1 for kinds this node
          // does not animate. This lets GetCurrentValue find an attribute without searching the
          // list. If a kind appears twice, the later index wins.
          int[]   atrKindToListIndexes = new int [ (int)SpriteAttributeKind.MaxCount ];
          Debug.Assert( atrKindToListIndexes != null );
          for( int m = 0;m < (int)SpriteAttributeKind.MaxCount; m++ ){
              atrKindToListIndexes[m] = -1;
          }
          animNodes[anim_node_idx].AttrKindToListIndexes = atrKindToListIndexes;

          for( int attr_idx = 0; attr_idx < attr_num; attr_idx++ ){
            reader.SetPosition( pos + attr_ofss[attr_idx] );

            int attrKind_raw = reader.ReadS32();
            SpriteAttributeKind attrKind = (SpriteAttributeKind)attrKind_raw;
            Debug.Assert( ( attrKind >= 0 && attrKind < SpriteAttributeKind.MaxCount ) 
                       || attrKind == SpriteAttributeKind.Invalid );
            // Invalid attributes are still stored in the list, but they are left out of the map,
            // so lookups never return them.
            if( attrKind != SpriteAttributeKind.Invalid ){
              atrKindToListIndexes[(int)attrKind] = attr_idx;
            }
            int key_num = (int)reader.ReadU32();

            animAttrs[attr_idx] = new SpriteAnimAttr();
            animAttrs[attr_idx].AttrKind = attrKind;
            animAttrs[attr_idx].KeyNum = key_num;

            uint[]  key_ofss = new uint [key_num];
            for( int i = 0; i < key_num; i++ ){
              key_ofss[i] = reader.ReadU32();          // ofs_of_each_key_1
            }

            SpriteAnimKey[] animKeys = new SpriteAnimKey[key_num];
            Debug.Assert( animKeys != null );
            animAttrs[attr_idx].AnimKeys = animKeys;

            for( int key_idx = 0; key_idx < key_num; key_idx++ ){
              reader.SetPosition( pos + key_ofss[key_idx] );

              int  time  = reader.ReadS32();
              SpriteInterpolationType interpType = (SpriteInterpolationType)reader.ReadS32();

              animKeys[key_idx]            = new SpriteAnimKey();
              animKeys[key_idx].Time       = time;
              animKeys[key_idx].InterpType = interpType;

              SpriteCurve curve = null;
              // Only Hermite and Bezier keys carry curve data, four floats in all. Other key types
              // have no curve bytes, so the value type comes right after the interpolation type.
              if( interpType == SpriteInterpolationType.Hermite 
              ||  interpType == SpriteInterpolationType.Bezier ){
                curve = new SpriteCurve();
                curve.StartTime   = reader.ReadFloat();
                curve.StartValue  = reader.ReadFloat();
                curve.EndTime     = reader.ReadFloat();
                curve.EndValue    = reader.ReadFloat();
              }
              animKeys[key_idx].Curve = curve;

              SpriteValue val = null;
              // Value types 1 to 6 are string, integer, real, boolean, hash and array. Any other
              // number reads no payload and leaves the key's value null.
              int value_type = reader.ReadS32();
              if( value_type == 1 ){      //  文字列
                string  str  = reader.ReadStringData();
                reader.SeekToAlignment(4);
                val = new SpriteValue( str );
              }else if( value_type == 2 ){//  整数値
                int integer = reader.ReadS32();
                val = new SpriteValue( integer );
              }else if( value_type == 3 ){//  実数値
                float  real  = reader.ReadFloat();
                val = new SpriteValue( real );
              }else if( value_type == 4 ){//  論理値
                bool   bool_ = (reader.ReadS32() != 0);
                val = new SpriteValue( bool_ );
              }else if( value_type == 5 ){//  ハッシュ値
                SpriteHashElem[] hash_ = ReadAnimHashValue( reader );
                val = new SpriteValue( hash_ );
              }else if( value_type == 6 ){//  配列値
                SpriteValue[] arr_ = ReadAnimArrayValue( reader );
                val = new SpriteValue( arr_ );
              }

              animKeys[key_idx].Value = val;
            }
          }
        }
      }
      return true;
    }

    /// <summary>
    /// アニメ情報のハッシュ値を読み込み
    /// </summary>
    private SpriteHashElem[] ReadAnimHashValue( Pelrania.BinaryReader reader )
    {
      int  hash_elem_num = (int)reader.ReadU32();

      SpriteHashElem[] hashElems = new SpriteHashElem[hash_elem_num];
      Debug.Assert( hashElems != null );

      for( int hash_elem_idx = 0; hash_elem_idx < hash_elem_num; hash_elem_idx++ ){
        hashElems[hash_elem_idx] = new SpriteHashElem();
        Debug.Assert( hashElems[hash_elem_idx] != null );

        string  hash_key  = reader.ReadStringData();
        reader.SeekToAlignment(4);
        hashElems[hash_elem_idx].Key = hash_key;

        SpriteValue hash_val = null;
        int hash_val_type = reader.ReadS32();
        if( hash_val_type == 1 ){      //  文字列
          string  str  = reader.ReadStringData();
          reader.SeekToAlignment(4);
          hash_val = new SpriteValue( str );
        }else if( hash_val_type == 2 ){//  整数値
          int integer = reader.ReadS32();
          hash_val = new SpriteValue( integer );
        }else if( hash_val_type == 3 ){//  実数値
          float  real  = reader.ReadFloat();
          hash_val = new SpriteValue( real );
        }else if( hash_val_type == 4 ){//  論理値
          bool   bool_ = (reader.ReadS32() != 0);
          hash_val = new SpriteValue( bool_ );
        }else if( hash_val_type == 5 ){//  ハッシュ値
          SpriteHashElem[] hash_ = ReadAnimHashValue( reader );
          hash_val = new SpriteValue( hash_ );
        }else if( hash_val_type == 6 ){//  配列値
          SpriteValue[] arr_ = ReadAnimArrayValue( reader );
          hash_val = new SpriteValue( arr_ );
        }

        hashElems[hash_elem_idx].Value = hash_val;
      }
      return hashElems;
    }

    /// <summary>
    /// アニメ情報の配列値を読み込み
    /// </summary>
    private SpriteValue[] ReadAnimArrayValue( Pelrania.BinaryReader reader )
    {
      int  arr_elem_num = (int)reader.ReadU32();

      SpriteValue[] arrElems = new SpriteValue[arr_elem_num];
      Debug.Assert( arrElems != null );

      for( int arr_elem_idx = 0; arr_elem_idx < arr_elem_num; arr_elem_idx++ ){
        SpriteValue arr_val = null;
        int arr_val_type = reader.ReadS32();
        if( arr_val_type == 1 ){      //  文字列
          string  str  = reader.ReadStringData();
          reader.SeekToAlignment(4);
          arr_val = new SpriteValue( str );
        }else if( arr_val_type == 2 ){//  整数値
          int integer = reader.ReadS32();
          arr_val = new SpriteValue( integer );
        }else if( arr_val_type == 3 ){//  実数値
          float  real  = reader.ReadFloat();
          arr_val = new SpriteValue( real );
        }else if( arr_val_type == 4 ){//  論理値
          bool   bool_ = (reader.ReadS32() != 0);
          arr_val = new SpriteValue( bool_ );
        }else if( arr_val_type == 5 ){//  ハッシュ値
          SpriteHashElem[] hash_ = ReadAnimHashValue( reader );
          arr_val = new SpriteValue( hash_ );
        }else if( arr_val_type == 6 ){//  配列値
          SpriteValue[] arr_ = ReadAnimArrayValue( reader );
          arr_val = new SpriteValue( arr_ );
        }

        arrElems[arr_elem_idx] = arr_val;
      }
      return arrElems;
    }

    /// <summary>
    /// 現在のアニメにノードが存在するか
    /// </summary>
    private bool IsNodeExistInCurrentAnim( int nodeNo )
    {
      if( animNo_ >= 0 && animNo_ < GetAnimNum() ){
        SpriteAnim anim = anims_[animNo_];

        int animNodeNum = anim.nodeNum_;

        for( int animNodeNo = 0; animNodeNo < animNodeNum; animNodeNo++ ){
          SpriteAnimNode animNode =anim.animNodes_[animNodeNo];

          if( animNode.nodeIndex_ == nodeNo ){
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// ノードのアニメ属性の現在の値を取得
    /// </summary>
    private float GetCurrentValue( int nodeNo, SpriteAttributeKind attrKind )
    {
      float ret      = 0.0f;
      if( attrKind == SpriteAttributeKind.Cell ){
        ret = -1.0f;
      }else if( attrKind == SpriteAttributeKind.SclX
             || attrKind == SpriteAttributeKind.SclY
             || attrKind == SpriteAttributeKind.Alpha ){
        ret = 1.0f;
      }

      if( animNo_ >= 0 && animNo_ < GetAnimNum() ){
        SpriteAnim anim = anims_[animNo_];

        int animNodeNum = anim.nodeNum_;

        for( int animNodeNo = 0; animNodeNo < animNodeNum; animNodeNo++ ){
          SpriteAnimNode animNode = anim.animNodes_[animNodeNo];

          if( animNode.nodeIndex_ != nodeNo ){
            continue;
          }

          if( attrKind == SpriteAttributeKind.Invalid ){
            continue;
          }
          int attrIndex = animNode.attrKindToListIndexes_[(int)attrKind];
          if( attrIndex < 0 ){
            continue;
          }
          SpriteAnimAttr  animAttr = animNode.animAttrs_[attrIndex];

          ret = GetCurrentKeyValue( attrKind,
                                    animAttr.AnimKeys,
                                    animAttr.KeyNum,
                                    (int)animCurFrames_[animNo_] );
          break;
        }

        //  前のアニメからの補間
        if( prevAnimNo_ >= 0 && prevAnimNo_ < GetAnimNum()
        &&  animIntpTime_ > 0
        &&  animIntpCount_ < animIntpTime_ ){
          if(   attrKind == SpriteAttributeKind.PosX
            ||  attrKind == SpriteAttributeKind.PosY
            ||  attrKind == SpriteAttributeKind.PosZ
            ||  attrKind == SpriteAttributeKind.RotX
            ||  attrKind == SpriteAttributeKind.RotY
            ||  attrKind == SpriteAttributeKind.RotZ
            ||  attrKind == SpriteAttributeKind.SclX
            ||  attrKind == SpriteAttributeKind.SclY ){
            anim = anims_[prevAnimNo_];

            animNodeNum = anim.nodeNum_;

            for( int animNodeNo = 0; animNodeNo < animNodeNum; animNodeNo++ ){
              SpriteAnimNode animNode = anim.animNodes_[animNodeNo];

              if( animNode.nodeIndex_ != nodeNo ){
                continue;
              }
  
              if( attrKind == SpriteAttributeKind.Invalid ){
                continue;
              }
              int attrIndex = animNode.attrKindToListIndexes_[(int)attrKind];
              if( attrIndex < 0 ){
                continue;
              }
              SpriteAnimAttr  animAttr = animNode.animAttrs_[attrIndex];
  
              float prev_val = GetCurrentKeyValue(  attrKind,
                                                    animAttr.AnimKeys,
                                                    animAttr.KeyNum,
                                                    (int)animCurFrames_[prevAnimNo_] );
              //  prevから今に遷移する補間位置を算出
              float intpRate = animIntpCount_/animIntpTime_;
              ret = ret * intpRate + prev_val * (1.0f-intpRate);

              break;
            }
          }
        }
      }
      return ret;
    }

    /// <summary>
    /// 属性値の数値に変換して現在の値を返す
    /// </summary>
    private float GetCurrentKeyValue( SpriteAttributeKind attrKind,
                                      SpriteAnimKey[]     keys,
                                      int                 keyNum,
                                      int                 frame )
    {
      int keyIdx = -1;

      if( keyNum > 0 ){
        for( int keyNo = 0; keyNo < keyNum; keyNo++ ){
          if( frame >= keys[keyNo].Time ){
            keyIdx = keyNo;
          }else{
            break;
          }
        }
      }

      float ret      = 0.0f;
      if( attrKind == SpriteAttributeKind.Cell ){
        ret = -1.0f;
      }else if( attrKind == SpriteAttributeKind.SclX
             || attrKind == SpriteAttributeKind.SclY
             || attrKind == SpriteAttributeKind.Alpha ){
        ret = 1.0f;
      }
      if( keyIdx >= 0 ){
        int frmKeyIdx  = -1;
        frmKeyIdx = keyIdx+1;
        if( frmKeyIdx >= keyNum ){
          frmKeyIdx = -1;
        }
        if( frmKeyIdx >= 0 ){
          float aryVal = keys[keyIdx].Value.GetValueFloat();
          float curVal = keys[frmKeyIdx].Value.GetValueFloat();
          int   frmKeyTime = keys[keyIdx].Time;
          int   curTime    = keys[frmKeyIdx].Time;
          float t          = 0.0f;
          // When two keys share a time, t stays 0 and no division by zero happens.
          if( curTime > frmKeyTime ){
            t = (float)(frame - frmKeyTime) / (float)(curTime - frmKeyTime);
          }
          // The key's curve object is given the times of its two neighbouring keys before
          // Interpolate runs. This changes the key that is stored.
          if( keys[keyIdx].InterpType == SpriteInterpolationType.Bezier 
          &&  keys[keyIdx].Curve != null ){
            keys[keyIdx].Curve.StartKeyTime = frmKeyTime;
            keys[keyIdx].Curve.EndKeyTime   = curTime;
          }
          ret = SpriteInterpolation.Interpolate( keys[keyIdx].InterpType,
                                                 aryVal,
                                                 curVal,
                                                 t,
                                                 keys[keyIdx].Curve );
        }else{
          ret = keys[keyIdx].Value.GetValueFloat();
        }
      }else if( keyNum > 0 && attrKind != SpriteAttributeKind.Cell ){
        ret = keys[0].Value.GetValueFloat();
      }
      return ret;
    }

    /// <summary>
    /// ノードのアニメ属性の現在の色値を取得
    /// </summary>
    private bool GetCurrentColorValue( int nodeNo, ref SpriteBlendType blendType, ref UnityEngine.Color color )
    {
      SpriteAttributeKind  attrKind = SpriteAttributeKind.Color;

      SpriteBlendType bt    = SpriteBlendType.Mix;
      UnityEngine.Color   col   = UnityEngine.Color.white;
      bool                found = false;

      if( animNo_ >= 0 && animNo_ < GetAnimNum() ){
        SpriteAnim anim = anims_[animNo_];

        int animNodeNum = anim.nodeNum_;

        for( int animNodeNo = 0; animNodeNo < animNodeNum; animNodeNo++ ){
          SpriteAnimNode animNode = anim.animNodes_[animNodeNo];

          if( animNode.nodeIndex_ != nodeNo ){
            continue;
          }

          if( attrKind == SpriteAttributeKind.Invalid ){
            continue;
          }
          int attrIndex = animNode.attrKindToListIndexes_[(int)attrKind];
          if( attrIndex < 0 ){
            continue;
          }
          SpriteAnimAttr  animAttr = animNode.animAttrs_[attrIndex];

          GetCurrentColorKeyValue(  animAttr.AnimKeys,
                                    animAttr.KeyNum,
                                    (int)animCurFrames_[animNo_],
                                    ref bt,
                                    ref col );
          found = true;
          break;
        }
      }

      if( found )
      {
        blendType = bt;
        color     = col;
      }
      return found;
    }


    /// <summary>
    /// アニメ属性の現在の色値を返す
    /// </summary>
    private bool GetCurrentColorKeyValue( SpriteAnimKey[] keys,
                                          int             keyNum,
                                          int             frame,
                                          ref SpriteBlendType blendType,
                                          ref UnityEngine.Color   color )
    {
      int keyIdx = -1;

      if( keyNum > 0 ){
        for( int keyNo = 0; keyNo < keyNum; keyNo++ ){
          if( frame >= keys[keyNo].Time ){
            keyIdx = keyNo;
          }else{
            break;
          }
        }
      }

      SpriteBlendType bt    = SpriteBlendType.Mix;
      UnityEngine.Color   col   = UnityEngine.Color.white;
      bool                findedBlendType  = false;
      bool                findedColor      = false;
      if( keyIdx >= 0 ){
        SpriteHashElem[] hash = keys[keyIdx].Value.GetHashValue();
        if( hash != null ){
          for( int hashIdx = 0; hashIdx < hash.Length; hashIdx++ ){
            if( hash[hashIdx].Key == "blendType" ){
              string strBt = hash[hashIdx].Value.GetValueString();
              // Strings other than the four shown leave Mix in place but still count as found, so
              // Mix is written out.
              if( strBt == "mix" ){
                bt = SpriteBlendType.Mix;
              }else if( strBt == "mul" ){
                bt = SpriteBlendType.Mul;
              }else if( strBt == "add" ){
                bt = SpriteBlendType.Add;
              }else if( strBt == "sub" ){
                bt = SpriteBlendType.Sub;
              }
              findedBlendType = true;
            }else if( hash[hashIdx].Key == "color" ){
              SpriteHashElem[] colHash = hash[hashIdx].Value.GetHashValue();
              if( colHash != null ){
                for( int colHashIdx = 0; colHashIdx < colHash.Length; colHashIdx++ ){
                  if( colHash[colHashIdx].Key == "rgba" ){
                    // The "rgba" string is parsed as hexadecimal and its bytes are read from high
                    // to low as alpha, red, green and blue. Example: "80FF0000" gives alpha
                    // 128/255 ≈ 0.50, red 1, green 0 and blue 0. System.Convert throws a
                    // FormatException on a string that is not valid hexadecimal.
                    uint rgba = System.Convert.ToUInt32( colHash[colHashIdx].Value.GetValueString(), 16 );
                    col.a = ( (float) ( (rgba >> 24) & 255) ) / 255.0f;
                    col.r = ( (float) ( (rgba >> 16) & 255) ) / 255.0f;
                    col.g = ( (float) ( (rgba >>  8) & 255) ) / 255.0f;
                    col.b = ( (float) ( (rgba      ) & 255) ) / 255.0f;
                    findedColor = true;
                  }
                }
              }
            }
          }
        }
      }
      if( findedBlendType )
      {
        blendType = bt;
      }
      if( findedColor )
      {
        color = col;
      }
      return true;
    }

    #endregion

  }
}
