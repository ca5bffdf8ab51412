// Stand-in for the Anti-Cheat Toolkit (CodeStage.AntiCheat.ObscuredTypes.ObscuredString): a plain
// string holder; nothing is encoded.
namespace CodeStage.AntiCheat.ObscuredTypes
{
	/// <summary>
	/// Holds a string.
	/// </summary>
	public class ObscuredString
	{
		string _value;

		public static implicit operator ObscuredString(string value)
		{
			if (value == null)
			{
				return null;
			}
			ObscuredString o = new ObscuredString();
			o._value = value;
			return o;
		}

		public static implicit operator string(ObscuredString o)
		{
			return o != null ? o._value : null;
		}
	}
}
