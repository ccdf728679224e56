using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// レベルに必要な経験値情報
	/// </summary>
	public class ExperienceData
	{
		/// <summary>
		/// Coefficients of y = a + b * x^c, all zero until SetupCoefficient runs, so every level
		/// needs 0 until then.
		/// </summary>
		float coA_ = 0f;		//増分
		float coB_ = 0f;		//上昇係数
		float coC_ = 0f;		//指数

		public static ExperienceData instance_ = new ExperienceData ();

		private ExperienceData()
		{
		}

		/// <summary>
		/// 経験値係数設定
		/// </summary>
		/// <param name='a'>
		/// 増分.
		/// </param>
		/// <param name='b'>
		/// 上昇係数.
		/// </param>
		/// <param name='c'>
		/// 指数.
		/// </param>
		public static void SetupCoefficient(float a,float b,float c)
		{
			if( instance_ == null )
				return;
			
			instance_.coA_ 			 = a;
			instance_.coB_ 			 = b;
			instance_.coC_ 			 = c;
		}


		/// <summary>
		/// レベルに必要な経験値を求める
		/// y=a+(x^c)*b
		/// y:必要経験値
		/// x:レベル-2
		/// a,b,c:上記参照
		/// </summary>
		/// <returns>
		/// The required experience.
		/// </returns>
		public static int GetRequiredExperience(int level)
		{
			if( instance_ == null )
				return 0;

			// Levels 0 and 1 need no experience; level 2 is where x starts at 0.
			if( level < 2 )
			{
				return 0;
			}
			else
			{
				// Adds 0.5 before truncating so positive results round to the nearest integer.
				// Example: a=10, b=5, c=2, level 4 gives 10 + 5*2^2 = 30.
				return (int)(instance_.coA_ + instance_.coB_* Mathf.Pow(level - 2,instance_.coC_)+0.5f );
			}
		}
	}
}
