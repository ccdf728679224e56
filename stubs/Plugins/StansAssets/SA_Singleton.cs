// Stand-in for Stan's Assets' SA_Singleton (not the library): a MonoBehaviour singleton whose instance is a new
// GameObject carrying T, made on first use and made again once that object has been destroyed.
using UnityEngine;
using UnionAssets.FLE;

public abstract class SA_Singleton<T> : EventDispatcher where T : EventDispatcher
{
	private static T instance_;

	public static T instance
	{
		get
		{
			if (instance_ == null) instance_ = new GameObject(typeof(T).Name).AddComponent<T>();
			return instance_;
		}
	}
}
