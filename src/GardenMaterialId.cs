/// <summary>
/// Names the ground materials a garden can be made of, with Null meaning none.
/// </summary>
public enum GardenMaterialId
{
	Null,
	Grass,
	Mud,
	Gravel,
	Paving,
	StickyMud
}
