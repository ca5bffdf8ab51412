using UnityEngine;




/// <summary>
/// House select.
/// </summary>
public class Screen_HouseSelect : ScreenBase
{


	#region Game Loop

	#region MonoBehaviour
	#endregion

	#endregion
}
