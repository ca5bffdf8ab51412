/*
 * Exercises the 2D collision world and the related geometry. It covers contact begin and end
 * callbacks with the contact's normal and point, raycast ordering, a particle stepped against a
 * ground plane and a wall, and containment in a concave triangulated area. Colliders are made
 * through Owner, which reports a fixed transform and zero velocity and counts its begin and end
 * callbacks.
 */
using System.Collections.Generic;
using MirevexPhysics;
using UnityEngine;
using Xunit;

public class PhysicsTests
{
	/// <summary>
	/// A collider owner that stands where it is put and counts its contacts.
	/// </summary>
	class Owner : Collider2d.IOwner
	{
		public Transform2d _transform;
		public bool _isStatic;
		public int _begins;
		public int _ends;

		Transform2d Collider2d.IOwner.Transform { get { return _transform; } }
		Vector2 Collider2d.IOwner.Velocity { get { return Vector2.zero; } }
		bool Collider2d.IOwner.IsStatic { get { return _isStatic; } }
		bool Collider2d.IOwner.IsSmall { get { return false; } }
		bool Collider2d.IOwner.IsEnabled { get { return true; } }
		int Collider2d.IOwner.Layer { get { return 0; } }
		void Collider2d.IOwner.OnAddRemove(CollisionWorld2d world, bool isAdd) { }
		bool Collider2d.IOwner.OnCollisionDetected(Collider2d other, Collision2d.Result result) { return true; }
		void Collider2d.IOwner.OnBeginContact(Collider2d other) { _begins++; }
		void Collider2d.IOwner.OnEndContact(Collider2d other) { _ends++; }
	}

	/// <summary>
	/// Places the owner, marks it static and adds a box centred on it; each test here then calls
	/// RefreshStaticCollisionTree before querying.
	/// </summary>
	static Collider2d Box(CollisionWorld2d world, Owner owner, Vector2 position, Vector2 halfSize)
	{
		owner._transform.Position = position;
		owner._isStatic = true;
		Collider2d collider = new Collider2d(owner);
		collider.Initialise(ColliderShape.Box, Vector2.zero, halfSize, false);
		world.AddCollider(collider);
		return collider;
	}

	[Fact]
	public void ContactBeginsWithAPushOutNormalAndEndsWhenApart()
	{
		CollisionWorld2d world = new CollisionWorld2d(4, 2, 10);
		Owner wallOwner = new Owner(), ballOwner = new Owner();
		// The wall spans y 1.5 to 2.5, while the ball of radius 0.5 at the origin reaches only y
		// 0.5, so the first update finds no contact.
		Collider2d wall = Box(world, wallOwner, new Vector2(0, 2), new Vector2(5, 0.5f));
		world.RefreshStaticCollisionTree();
		Collider2d ball = new Collider2d(ballOwner);
		ball.Initialise(ColliderShape.Sphere, Vector2.zero, new Vector2(0.5f, 0.5f), false);
		world.AddCollider(ball);

		world.OnUpdate(0.02f);
		Assert.Equal(0, ballOwner._begins);

		// At y 1.2 the ball's top is at 1.7, overlapping the wall's lower face at 1.5; the ball's
		// normal points down, away from the wall, and the contact point lies on that face.
		ballOwner._transform.Position = new Vector2(1, 1.2f);
		world.OnUpdate(0.02f);
		world.OnUpdate(0.02f);
		Assert.Equal(1, ballOwner._begins);
		Assert.Equal(1, wallOwner._begins);
		Contact2d contact = Assert.Single(ball.ContactList);
		Assert.Same(wall, contact.GetOtherCollider(ball));
		Assert.Equal(-1.0f, contact.GetNormal(ball).y, 3);
		Assert.Equal(1.5f, contact.GetPosition(ball).y, 3);

		// Back at y 0 the ball no longer overlaps the wall, so both owners hear one end.
		ballOwner._transform.Position = new Vector2(1, 0);
		world.OnUpdate(0.02f);
		Assert.Equal(1, ballOwner._ends);
		Assert.Equal(1, wallOwner._ends);
		Assert.Empty(ball.ContactList);
	}

	[Fact]
	public void RaycastGivesTheNearerColliderFirst()
	{
		CollisionWorld2d world = new CollisionWorld2d(4, 1, 10);
		// The boxes span y 7 to 9 and y 3 to 5; the ray of length 5 from the origin stops short of
		// the far box and meets the near one at y 3.
		Collider2d far = Box(world, new Owner(), new Vector2(0, 8), Vector2.one);
		Collider2d near = Box(world, new Owner(), new Vector2(0, 4), Vector2.one);
		world.RefreshStaticCollisionTree();

		List<CollisionWorld2d.RaycastHit> hits = new List<CollisionWorld2d.RaycastHit>();
		world.DoRaycast(new Ray2d(Vector2.zero, new Vector2(0, 2), 5.0f), -1, false, false, true, false, true, hits);

		CollisionWorld2d.RaycastHit hit = Assert.Single(hits);
		Assert.Same(near, hit._collider);
		Assert.Equal(3.0f, hit._length, 2);
	}

	[Fact]
	public void ParticleLandsOnTheGroundHeightAndAWallStopsIt()
	{
		RollingParticle particle = new RollingParticle();
		particle.Position = new Vector3(0, 1, 0);
		RollingParticle.WallCollisionParams wallParams = new RollingParticle.WallCollisionParams();
		wallParams._radius = 0.5f;
		Plane ground = new Plane(Vector3.up, 0.25f);

		// Walls are cleared and re-added each step, so every step sees the one wall at z 3; with
		// radius 0.5 the particle's centre should stop near z 2.5.
		for (int i = 0; i < 200; i++)
		{
			particle.ResetWalls();
			particle.AddWall(new Vector3(0, 0, 3), Vector3.back, 0.0f);
			particle.DoGroundCollision(ground, 0.02f);
			particle.DoWallCollision(wallParams, 0.02f, null);
			particle.ApplyRollForce(2.0f, 0.02f);
			particle.DoFriction(0.02f);
			particle.IntegratePosition(0.02f, null);
		}

		Assert.True(particle.IsOnGround);
		Assert.Equal(0.25f, particle.Position.y, 2);
		Assert.InRange(particle.Position.z, 2.0f, 2.6f);
		Assert.True(particle.wallImpulse.z < 0.0f);
	}

	[Fact]
	public void ConcaveAreaContainsItsInsideButNotItsNotch()
	{
		StandInPlayer.Reset();
		PolyArea area = StandInPlayer.Place<PolyArea>("Area");
		area.transform.position = new Vector3(10, 0, 0);
		// An L shape whose arms cover z 0 to 1 and x 0 to 1, leaving a notch from (1,1) to (4,4)
		// outside it.
		area._points.AddRange(new Vector3[] { new Vector3(0, 0, 0), new Vector3(4, 0, 0), new Vector3(4, 0, 1), new Vector3(1, 0, 1), new Vector3(1, 0, 4), new Vector3(0, 0, 4) });

		Owner owner = new Owner();
		owner._transform.Position = new Vector2(10, 0);
		Collider2d collider = new Collider2d(owner);
		collider.Initialise(ColliderShape.Triangles, Vector2.zero, Vector2.zero, true);
		for (int i = 0; i < area.NumVertices; i++)
		{
			// The collider sits where the area does, so vertices relative to the area, with scene
			// x and z becoming 2D x and y, map back to the same scene spots.
			Vector3 vertex = area.Vertices[i].ScenePos - area.transform.position;
			collider.AddVertex(new Vector2(vertex.x, vertex.z));
		}
		area.ProcessTriangles((int a, int b, int c) => collider.AddTriangle(a, b, c));

		// Local (0.5, 3.5) and (3.5, 0.5) fall in the two arms; (2.5, 2.5) falls in the notch.
		Assert.True(collider.ContainsPoint(new Vector2(10.5f, 3.5f)));
		Assert.True(collider.ContainsPoint(new Vector2(13.5f, 0.5f)));
		Assert.False(collider.ContainsPoint(new Vector2(12.5f, 2.5f)));
		Assert.True(area.DoesContainScenePoint(new Vector3(10.5f, 0, 3.5f)));
		Assert.False(area.DoesContainScenePoint(new Vector3(12.5f, 0, 2.5f)));
	}
}
