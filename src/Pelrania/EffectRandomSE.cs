using UnityEngine;
using System;

namespace Pelrania
{
public class EffectRandomSE : MonoBehaviour {
	[SerializeField]
	private string[]					seList_;

	[SerializeField]
	private float						minInterval_ = 0;

	[SerializeField]
	private float						maxInterval_ = 10;

	/// <summary>
	/// Starts at 0, so the first sound plays on the first frame.
	/// </summary>
	private float						timer_;									// Timer of automatic.

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		timer_ -= Time.deltaTime;
		if( timer_ > 0 ) {
			return;
		}
		// The max is exclusive for ints, so any index is in range; an empty list would fail here.
		int no = UnityEngine.Random.Range( 0, seList_.Length );
		SoundManager.Play( seList_[no], null, 0.0f );
		// Added, not set, so an overshoot this frame shortens the next wait.
		timer_ += UnityEngine.Random.Range( minInterval_, maxInterval_ );
	}
}
}
