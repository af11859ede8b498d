/*
 * Pools a fixed set of eight skid marks under one root object found or created by Get. Awake
 * creates each mark with 32 points and the shared material. Each mark is made a child so its
 * fade-out message reaches this component. GetFreeSkidMark pops a mark from a stack of free marks,
 * and SkidMark_FadedOut pushes it back.
 */
using UnityEngine;

[AddComponentMenu("Graphics/Skid Mark Manager")]
public class SkidMarkManager : MonoBehaviour
{
	private const int c_maxSkidMarks = 8;
	private const int c_pointCount = 32;

	private static readonly string c_skidMarkManagerName = "__SkidMarkManager";
	private static readonly string c_skidMarkManagerFind = "/" + c_skidMarkManagerName;

	private SkidMark[] m_freeSkidMarks;
	private int m_numFreeSkidMarks;
	private Material m_material;

	private void Awake()
	{
		// Loaded once from Resources and shared by every mark.
		m_material = Resources.Load("Materials/SkidMark") as Material;

		m_freeSkidMarks = new SkidMark[c_maxSkidMarks];
		m_numFreeSkidMarks = c_maxSkidMarks;

		for (int index = 0; index != c_maxSkidMarks; index++)
		{
			// CREATE GAMEOBJECT
			GameObject _skidMarkObject = new GameObject("SkidMark");

			// ADD COMPONENT AND INITIALISE
			SkidMark _skidMark = _skidMarkObject.AddComponent<SkidMark>();
			_skidMark.Initialise(c_pointCount);
			_skidMark.renderer.sharedMaterial = m_material;

			// SET PARENT
			_skidMarkObject.transform.parent = transform;

			// ADD TO FREE LIST
			m_freeSkidMarks[index] = _skidMark;
		}
	}

	public SkidMark GetFreeSkidMark()
	{
		// Returns null once all eight marks are in use.
		if (m_numFreeSkidMarks > 0)
		{
			// RETURN AND REMOVE LAST ITEM
			int listIndex = --m_numFreeSkidMarks;
			SkidMark skidMark = m_freeSkidMarks[listIndex];
			m_freeSkidMarks[listIndex] = null;
			return skidMark;
		}

		return null;
	}

	public static SkidMarkManager Get()
	{
		// SEE IF DOES EXIST, CREATE IF NOT.
		GameObject skidMarkManager = GameObject.Find(c_skidMarkManagerFind);
		if (skidMarkManager == null)
		{
			skidMarkManager = new GameObject(c_skidMarkManagerName);
			skidMarkManager.AddComponent<SkidMarkManager>();
		}

		// RETURN COMPONENT
		return skidMarkManager.GetComponent<SkidMarkManager>();
	}

	// CALLBACKS

	public void SkidMark_FadedOut(SkidMark _skidMark)
	{
		// Pushes onto the stack; the count can't exceed eight, so each mark must come back only
		// once per checkout.
		m_freeSkidMarks[m_numFreeSkidMarks++] = _skidMark;
	}
}
