using UnityEngine;

public class DialogWindowDebug : MonoBehaviour {

	public string			group			= string.Empty;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
}
