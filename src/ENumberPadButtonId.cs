/// <summary>
/// Keys on a number pad; the digit members run 0 to 9, so Digit5 equals 5.
/// </summary>
public enum ENumberPadButtonId
{
	Digit0,
	Digit1,
	Digit2,
	Digit3,
	Digit4,
	Digit5,
	Digit6,
	Digit7,
	Digit8,
	Digit9,
	DPoint,
	Negate,
	BSpace,
	Cancel,
	Confirm
}
