namespace solritor
{
	/// <summary>
	/// キー間の補間
	/// </summary>
	public static class SpriteInterpolation
	{
		//-------------------------------------------
		/// <summary>
		/// start から end への補間値を返す. t is the 0..1 position between the two keys.
		/// Hermite takes curve.StartValue/EndValue as the start/end tangents over the whole
		/// segment. Bezier takes the curve's (time,value) pairs as handle offsets from the start
		/// and end keys, with StartKeyTime/EndKeyTime as the keys' frames. A missing curve falls
		/// back to linear.
		/// </summary>
		public static float Interpolate( SpriteInterpolationType type, float start, float end, float t, SpriteCurve curve )
		{
			switch( type ){
			case SpriteInterpolationType.Linear:
				return start + ( end - start ) * t;
			case SpriteInterpolationType.Acceleration:
				return start + ( end - start ) * t * t;
			case SpriteInterpolationType.Deceleration:
				return start + ( end - start ) * ( 1.0f - ( 1.0f - t ) * ( 1.0f - t ) );
			case SpriteInterpolationType.Hermite:
				if( curve == null ){
					goto case SpriteInterpolationType.Linear;
				}
				{
					float t2 = t * t;
					float t3 = t2 * t;
					return ( 2.0f * t3 - 3.0f * t2 + 1.0f ) * start
						 + ( t3 - 2.0f * t2 + t ) * curve.StartValue
						 + ( -2.0f * t3 + 3.0f * t2 ) * end
						 + ( t3 - t2 ) * curve.EndValue;
				}
			case SpriteInterpolationType.Bezier:
				if( curve == null ){
					goto case SpriteInterpolationType.Linear;
				}
				return Bezier( start, end, t, curve );
			default:
				return start;
			}
		}

		//-------------------------------------------
		/// <summary>
		/// 3次ベジェ. Finds the curve parameter whose time equals the sampled frame by bisection
		/// (handle times are clamped into the key span so time rises monotonically), then returns
		/// the value there.
		/// </summary>
		static float Bezier( float start, float end, float t, SpriteCurve curve )
		{
			float x0 = curve.StartKeyTime;
			float x3 = curve.EndKeyTime;
			float y1 = start + curve.StartValue;
			float y2 = end + curve.EndValue;
			float u = t;
			if( x3 > x0 ){
				float x1 = System.Math.Clamp( x0 + curve.StartTime, x0, x3 );
				float x2 = System.Math.Clamp( x3 + curve.EndTime, x0, x3 );
				float x = x0 + ( x3 - x0 ) * t;
				float lo = 0.0f, hi = 1.0f;
				for( int i = 0; i < 24; ++i ){
					u = ( lo + hi ) * 0.5f;
					if( Cubic( x0, x1, x2, x3, u ) < x ){
						lo = u;
					}else{
						hi = u;
					}
				}
				u = ( lo + hi ) * 0.5f;
			}
			return Cubic( start, y1, y2, end, u );
		}

		static float Cubic( float p0, float p1, float p2, float p3, float u )
		{
			float v = 1.0f - u;
			return v * v * v * p0 + 3.0f * v * v * u * p1 + 3.0f * v * u * u * p2 + u * u * u * p3;
		}
	}
}
