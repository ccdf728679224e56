/*
 * Hands out target positions for avatars from this object's child transforms and records in
 * avatarList_ which avatar holds each child index. GetRandom falls back to the avatar's own
 * position when no instance is registered. Otherwise GetRandomPos scans the children from a random
 * start, wrapping around. It reuses a slot only if the recorded holder is gone or its goal (when
 * moving) or current position is at least 20 units from that child.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using solritor;

namespace Pelrania
{
public class AvatarPos : FullInspector.BaseBehavior
{
	/// <summary>
	/// Set in Awake and reassigned on every Update, so with several instances it refers to
	/// whichever ran last.
	/// </summary>
	private static AvatarPos			current_ = null;
	[FullInspector.ShowInInspector] [SerializeField]
	private Dictionary<int, AvatarController>	avatarList_ = new Dictionary<int, AvatarController>();

	//=========================================================
	// public:
	//=========================================================
	public static Vector3 GetRandom( AvatarController ac )
	{
		if( !(bool)current_ ) {
			return ac.transform.localPosition;
		}
		return current_.GetRandomPos( ac );
	}

	//=========================================================
	// private:
	//=========================================================
	private Vector3 GetRandomPos( AvatarController ac )
	{
		int num = transform.childCount;
		int n = UnityEngine.Random.Range( 0, num );
		Vector3 p0 = Vector3.zero;
		Vector3 p1 = Vector3.zero;
		// Visits each child exactly once. For example, with 4 children and a start of 2 it checks
		// 2, 3, 0, 1.
		for( int i = 0; i < num; i++, n++ ) {
			if( n >= num ) {
				n = 0;
			}
			if( avatarList_.ContainsKey( n ) ) {
				p0 = transform.GetChild( n ).localPosition;
				AvatarController ac2 = avatarList_[n];
				if( (bool)ac2 ) {
					if( ac2.isMoving ) {
						p1 = ac2.GetGoalPos();
					}
					else {
						p1 = ac2.transform.localPosition;
					}
					// A holder within 20 units keeps its slot, so the scan moves on; comparing
					// squared lengths avoids a square root.
					if( ( p1 - p0 ).sqrMagnitude < 20.0f*20.0f ) {
						continue;
					}
				}
				// A destroyed or distant holder loses the slot, and the caller is registered in
				// its place.
				avatarList_.Remove( n );
			}
			avatarList_.Add( n, ac );
			return transform.GetChild( n ).localPosition;
		}

		// Reached when there are no children or every slot is held by a nearby avatar.
		return ac.transform.localPosition;
	}

	//=========================================================
	// MonoBehaviour.
	//=========================================================
	protected override void Awake()
	{
		base.Awake();
		current_ = this;
	}

	//---------------------------------------------------------
	void Start()
	{
	}

	//---------------------------------------------------------
	void Update()
	{
		current_ = this;
	}
}
}
