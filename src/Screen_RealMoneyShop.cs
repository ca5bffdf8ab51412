/*
 * Declares a screen that adds nothing to what ScreenBase provides.
 */
using UnityEngine;

public class Screen_RealMoneyShop : ScreenBase
{
}
