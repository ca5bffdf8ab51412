// Stand-in for the Anti-Cheat Toolkit (CodeStage.AntiCheat.ObscuredTypes.ObscuredLong): a plain long
// holder; nothing is encoded.
namespace CodeStage.AntiCheat.ObscuredTypes
{
	/// <summary>
	/// Holds a long.
	/// </summary>
	public struct ObscuredLong
	{
		long _value;

		public static implicit operator ObscuredLong(long value)
		{
			ObscuredLong o;
			o._value = value;
			return o;
		}

		public static implicit operator long(ObscuredLong o)
		{
			return o._value;
		}
	}
}
