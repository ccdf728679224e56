using System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// Keeps pools of effects per EffectID on the scene object "EffectManager" (made on first use;
	/// EffectTelop runs its coroutines on it). Play hands out a free effect of the pool, or a new
	/// one when all are busy; each frame the playing effects are updated and the finished ones go
	/// back to being free.
	/// </summary>
	public class EffectManager : MonoBehaviour
	{
		private const string OBJECT_NAME = "EffectManager";

		private static EffectManager instance_;

		private readonly Dictionary<EffectID, List<Effect>> effects_ = new Dictionary<EffectID, List<Effect>>();

		/// <summary>
		/// Preloads the pool of an effect up to num instances.
		/// </summary>
		public static void CreateEffects(EffectID effectID, int num)
		{
			List<Effect> list = GetInstance().GetList(effectID);
			while (list.Count < num) {
				list.Add(new Effect(effectID, GameConst.LAYER_WORLD));
			}
		}

		/// <summary>
		/// Starts an effect at pos with the given rotation and scale; it plays once and is then
		/// free for the next Play.
		/// </summary>
		public static Effect Play(EffectID effectID, Vector3 pos, Vector3 rot, Vector3 scale)
		{
			List<Effect> list = GetInstance().GetList(effectID);
			Effect effect = list.Find(e => !e.IsPlaying());
			if (effect == null) {
				effect = new Effect(effectID, GameConst.LAYER_WORLD);
				list.Add(effect);
			}
			effect.SetPos(pos);
			effect.GetSprite().SetRot(rot);
			effect.SetScale(scale);
			effect.StartMove(null);
			return effect;
		}

		/// <summary>
		/// Destroys every pooled effect, playing or not. The manager object itself stays, so
		/// coroutines running on it go on.
		/// </summary>
		public static void DestroyEffectsWithoutInit()
		{
			if (instance_ == null) {
				return;
			}
			foreach (List<Effect> list in instance_.effects_.Values) {
				foreach (Effect effect in list) {
					effect.PreDestroy();
				}
			}
			instance_.effects_.Clear();
		}

		private static EffectManager GetInstance()
		{
			if (instance_ == null) {
				GameObject go = GameObject.Find(OBJECT_NAME);
				if (go == null) {
					go = new GameObject(OBJECT_NAME);
				}
				instance_ = go.GetComponent<EffectManager>();
				if (instance_ == null) {
					instance_ = go.AddComponent<EffectManager>();
				}
			}
			return instance_;
		}

		private List<Effect> GetList(EffectID effectID)
		{
			List<Effect> list;
			if (!effects_.TryGetValue(effectID, out list)) {
				list = new List<Effect>();
				effects_.Add(effectID, list);
			}
			return list;
		}

		private void Update()
		{
			foreach (List<Effect> list in effects_.Values) {
				foreach (Effect effect in list) {
					// The update in which its animation ends hides it; it is then skipped until
					// played again.
					if (effect.IsPlaying()) {
						effect.Update();
					}
				}
			}
		}
	}
}
