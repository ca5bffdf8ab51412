namespace MirevexPhysics
{
	/// <summary>
	/// Shape of a 2D collider. A cylinder seen from above is a circle, as is a sphere.
	/// </summary>
	public enum ColliderShape
	{
		Sphere,
		Box,
		Cylinder,
		ConvexVertices,
		LineList,
		Triangles
	}
}
