/*
 * Declares an empty screen class deriving from ScreenBase, with no members.
 */
using UnityEngine;




public class Screen_HighScores : ScreenBase
{
	#region Game Loop

	#region MonoBehaviour

	#endregion

	#endregion
}
