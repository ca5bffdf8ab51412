/*
 * An empty screen type whose behaviour is all inherited from ScreenBase.
 */
using UnityEngine;

public class Screen_Share : ScreenBase
{
}
