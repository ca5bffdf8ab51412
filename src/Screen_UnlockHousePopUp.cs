/*
 * Unlock-house pop-up screen that adds nothing to ScreenBase.
 */
using UnityEngine;

public class Screen_UnlockHousePopUp : ScreenBase
{
}
