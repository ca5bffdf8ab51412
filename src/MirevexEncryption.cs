/// <summary>
/// Encryption modes a saved object can use, including none.
/// </summary>
public enum MirevexEncryption{
	None,
	XOR,
	AES
}
