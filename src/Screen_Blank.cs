/*
 * Screen with no behaviour beyond ScreenBase.
 */
using UnityEngine;

public class Screen_Blank : ScreenBase
{
}
