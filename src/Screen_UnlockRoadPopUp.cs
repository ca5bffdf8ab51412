/*
 * Unlock-road pop-up screen that adds nothing to ScreenBase.
 */
using UnityEngine;

public class Screen_UnlockRoadPopUp : ScreenBase
{
}
