/*
 * Draws an on-screen debug readout of the particle systems in view of the main camera. Each Update
 * finds every ParticleSystem in the scene, keeps those whose renderer bounds fall within the
 * camera frustum, and adds up their live particle counts. OnGUI then draws that total and one name
 * and count row for each visible system, using styles from the assigned skin. The frustum planes
 * are cached and rebuilt only when the camera's position, rotation or field of view changes.
 */
using UnityEngine;
using System.Collections.Generic;

public class particleStats : MonoBehaviour {


	/// <summary>
	/// Must contain the SectionHeader, SectionAttribName and SectionAttribValue styles that OnGUI
	/// uses.
	/// </summary>
	public GUISkin statViewSkin;
	private Camera cam;
	private Plane[] planes;
	/// <summary>
	/// The last camera state the cached planes were built from; Start sets only the position, so
	/// camRot and camFov keep their default values and the first Update rebuilds the planes.
	/// </summary>
	private Vector3 camPos;
	private Quaternion camRot;
	private float camFov;
	
	private ParticleSystem[] allParticleSystems;
	private List<ParticleSystem> inViewParticleSystems;
	/// <summary>
	/// Top of the first row of the per-system list; each row adds 20, so the third row sits at 90 +
	/// 40 = 130.
	/// </summary>
	private int PSDetailsYPos = 90;
	private int PSDetailsOffset;
	
	private int currentParticleCount;
	
	/// <summary>
	/// Running total used while summing, copied into currentParticleCount once the sum is complete.
	/// </summary>
	private int tmpCount;

	private const string particleSectionTitle = "All Particles";
	private const string particleCountTitle = "Total particle count: ";
	private const string IndividualPSTitle = "Individual Particle Systems";

	private const string sectionTitleStyle = "SectionHeader";
	private const string sectionAttribStyle = "SectionAttribName";
	private const string sectionValueStyle = "SectionAttribValue";



	// Use this for initialization
	void Start () {
		cam = Camera.main;
		camPos = cam.transform.position;
		planes = GeometryUtility.CalculateFrustumPlanes(cam);
	}
	
	// Update is called once per frame
	void Update () {
	
		// The planes are recalculated when the camera moves, rotates or changes its field of view.
		if(camPos != cam.transform.position || camRot != cam.transform.rotation || camFov != cam.fieldOfView)
		{
			planes = GeometryUtility.CalculateFrustumPlanes(cam);
			camPos = cam.transform.position;
			camRot = cam.transform.rotation;
			camFov = cam.fieldOfView;
		}
		
		tmpCount = 0;
		
		findAllParticleSystems();
		// A new list is built every frame, so systems that leave the view drop out of the readout.
		inViewParticleSystems = new List<ParticleSystem>();
		for(int i=0;i<allParticleSystems.Length;i++)
		{
			// A system counts as in view when its renderer's bounding box touches the frustum,
			// even if most of it is off-screen.
			if(GeometryUtility.TestPlanesAABB(planes, allParticleSystems[i].renderer.bounds))
			{
				inViewParticleSystems.Add(allParticleSystems[i]);
			}
		}
		
		for(int i=0;i<inViewParticleSystems.Count;i++)
		{
			tmpCount += inViewParticleSystems[i].particleCount;	
		}
		
		currentParticleCount = tmpCount;
	}
	
	void findAllParticleSystems()
	{
		// The scene is searched every frame, so newly spawned or destroyed systems show up at
		// once.
		allParticleSystems = FindObjectsOfType(typeof(ParticleSystem)) as ParticleSystem[];
	}

	void OnGUI() 
	{
		GUI.skin = statViewSkin;

		// create the label for the overall section
		GUI.Label(new Rect(10,10,200, 26),  particleSectionTitle, sectionTitleStyle);

		// Particle count title
		GUI.Label(new Rect(10,30,200, 26),  particleCountTitle, sectionAttribStyle);
		// Shows the total from the last Update, which counts only systems in view.
		GUI.Label(new Rect(150,30,200, 26), currentParticleCount.ToString(), sectionValueStyle);

		// and the individual Particle Systems
		GUI.Label(new Rect(10,70,200, 26),  IndividualPSTitle, sectionTitleStyle);

		for(int i=0;i<inViewParticleSystems.Count;i++)
		{
			GUI.Label(new Rect(10,PSDetailsYPos + PSDetailsOffset, 200, 26), inViewParticleSystems[i].name, sectionAttribStyle);
			GUI.Label(new Rect(150,PSDetailsYPos + PSDetailsOffset, 200, 26), inViewParticleSystems[i].particleCount.ToString(), sectionValueStyle);
			// Moves the next row 20 pixels down.
			PSDetailsOffset += 20;
		}
		// Reset so the next OnGUI call, which can come more than once a frame, starts the rows at
		// PSDetailsYPos again.
		PSDetailsOffset = 0;

	}

}       
