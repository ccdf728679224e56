// Stand-in for FullInspector (not the library): the base classes, serializer type and attribute the game names.
// The editor inspector and its serializers are absent; the bases behave as plain MonoBehaviour/ScriptableObject.
using System;
using UnityEngine;

namespace FullInspector
{
	public class BaseBehavior : MonoBehaviour
	{
		protected virtual void Awake()
		{
		}
	}

	public class BaseScriptableObject<TSerializer> : ScriptableObject
	{
		protected virtual void OnEnable()
		{
		}
	}

	/// <summary>
	/// Named only as the type argument of BaseScriptableObject.
	/// </summary>
	public class JsonNetSerializer
	{
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class ShowInInspectorAttribute : Attribute
	{
	}
}
