/// <summary>
/// Contract for an object that owns a 2D garden collider and can draw it for debugging.
/// </summary>
public interface IGardenCollisionOwner 
{
	MirevexPhysics.Collider2d _pCollider{get;}
	
	void OnDebugRender (DebugDraw.EDrawLineFunc drawLineFunc);
}
