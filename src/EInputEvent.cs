/// <summary>
/// Whether an input is pressed or released, and the basic controls it applies to.
/// </summary>
public enum InputEvent
{
	Down,
	Up
}

public enum SimpleInputControl
{
	Left,
	Right,
	Up,
	Down,
	Jump,
	Attack
}
