// Stand-in for TorroNor.Neuron, outside code of unknown origin: only the type of IOverridable's
// parameter (nothing implements IOverridable).
namespace TorroNor
{
	/// <summary>
	/// A data node that overrides an object's data.
	/// </summary>
	public class Neuron
	{
	}
}
