/*
 * Adds nothing to ScreenBase, so it behaves exactly as a base screen.
 */
using UnityEngine;

public class Screen_GrassBackground : ScreenBase
{
}
