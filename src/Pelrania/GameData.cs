/*
 * Serves as the base for loaded data assets, carrying the serialized ID that DataLoader matches
 * lookups against.
 */
using solritor;
using UnityEngine;
using FullInspector;

namespace Pelrania
{
	public class GameData : BaseScriptableObject<JsonNetSerializer>
	{
		[SerializeField]
		private string _ID;
		public string ID
		{
			get { return _ID; }
			set { _ID = value; }
		}
		
		protected override void OnEnable ()
		{
	    	base.OnEnable();
		}
	}
}
