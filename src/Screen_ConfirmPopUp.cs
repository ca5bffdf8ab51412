/*
 * Declares a screen type that takes all its behaviour from ScreenBase unchanged.
 */
using UnityEngine;

public class Screen_ConfirmPopUp : ScreenBase {
}
