/*
 * Each frame, in edit and play mode, feeds the scene positions of two line paths' vertices into a
 * 2D GJK solver and draws a red debug line between the two result points it reports.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GjkTest : MonoBehaviour
{
	#region " Serialised "
	public LinePath _shape1;
	public LinePath _shape2;
	#endregion

	#region " Privates "
	MirevexPhysics.Gjk2dSolver _solver;
	#endregion
	
	#region " MonoBehaviour overridables "
	void Awake()
	{
		_solver = new MirevexPhysics.Gjk2dSolver();
	}

	void Update()
	{
		if (_shape1 != null && _shape2 != null)
		{
			DoTest();
		}
	}
	#endregion

	#region " Private methods "
	void DoTest()
	{
		// Init solver:
		if (_solver == null)
		{
			// The solver is also created here when it is null, so the test does not depend on
			// Awake having set it.
			_solver = new MirevexPhysics.Gjk2dSolver();
		}
		_solver.Reset();

		foreach (LinePath.Vertex v in _shape1.Vertices)
		{
			_solver.AddVertexA(v.ScenePos);
		}

		foreach (LinePath.Vertex v in _shape2.Vertices)
		{
			_solver.AddVertexB(v.ScenePos);
		}

		// Solve:
		_solver.Solve();

		// Output result:
		Debug.DrawLine(_solver.ResultPointA, _solver.ResultPointB, Color.red);
	}
	#endregion
}
