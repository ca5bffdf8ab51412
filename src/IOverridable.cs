/// <summary>
/// Contract for objects that accept an override from a node.
/// </summary>
public interface IOverridable
{
    void Override(TorroNor.Neuron node);
}
