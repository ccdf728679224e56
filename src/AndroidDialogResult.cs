/*
 * Dialog outcomes from yes and no through rating choices to close, numbered 0 to 5.
 */
using UnityEngine;

public enum AndroidDialogResult {
	YES = 0,
	NO  = 1,
	RATED = 2, 
	REMIND = 3,
	DECLINED = 4,
	CLOSED = 5
}
