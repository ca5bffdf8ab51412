namespace MirevexPhysics
{
	/// <summary>
	/// Small collision formulas shared by the bodies.
	/// </summary>
	public static class PhysicsHelper
	{
		/// <summary>
		/// Impulse along a contact normal that turns the closing speed relVel (negative while the
		/// bodies approach) into a parting speed of bounce × -relVel, between masses massA and massB
		/// (float.MaxValue for an immovable body). Zero while the bodies part. Friction acts across
		/// the normal, so it adds nothing to this impulse.
		/// </summary>
		public static float ComputeCollisionImpulse(float massA, float massB, float relVel, float bounce, float friction)
		{
			float invMassSum = 1.0f / massA + 1.0f / massB;
			if (relVel >= 0.0f || invMassSum <= 0.0f)
			{
				return 0.0f;
			}
			return -(1.0f + bounce) * relVel / invMassSum;
		}
	}
}
