/*
 * Scrolls one material slot's main texture by adding elapsed time times speed to its offset on
 * each axis every frame.
 */
using UnityEngine;

public class SM_UVScroller : MonoBehaviour {

	public int targetMaterialSlot;
	public float speedX;
	public float speedY = 0.5F;
	private float timeWentX;
	private float timeWentY;
	Material m_material;
	void Awake()
	{
		m_material = GetComponent<Renderer>().materials[targetMaterialSlot];
	}
	void Update () {
		float h = Time.deltaTime;
		timeWentY += h * speedY;
		timeWentX += h * speedX;
		m_material.SetTextureOffset("_MainTex",  new Vector2(timeWentX, timeWentY));
	}
}
