/*
 * A screen type that adds nothing to ScreenBase.
 */
using UnityEngine;


public class Screen_Dialogue : ScreenBase 
{

}
