/*
 * Base for box-shaped triggers: it turns Unity's trigger and collision callbacks into three events
 * that carry the other GameObject, so listeners subscribe instead of subclassing. Enter, stay and
 * exit from both trigger contacts and collisions raise the same three events. The boxCollider
 * property finds or adds the BoxCollider and makes it a trigger on first access, and OnDrawGizmos
 * draws that box in its local space.
 */
using System;
using UnityEngine;

[RequireComponent (typeof(BoxCollider))]
public class BaseTrigger : MonoBehaviour
{
	#region event define
	public event Action<GameObject> onTriggerEnter;
	public event Action<GameObject> onTriggerStay;
	public event Action<GameObject> onTriggerExit;
	#endregion

	#region unity callback
	#region editor only
	protected virtual void OnDrawGizmos ()
	{
		Gizmos.color = new Color (0f, 1f, 0f, 0.5f);
		// Setting the gizmo matrix to local-to-world lets center and size be drawn as local
		// values, so the box follows the object's rotation and scale.
		Gizmos.matrix = this.transform.localToWorldMatrix;
		Gizmos.DrawCube (boxCollider.center, boxCollider.size);
		Gizmos.DrawWireCube (boxCollider.center, boxCollider.size);
	}
	#endregion
	#region monobehaviour basic function
	protected virtual void OnTriggerEnter (Collider collider)
	{
		if (onTriggerEnter != null) {
			onTriggerEnter(collider.gameObject);
		}
	}

	protected virtual void OnTriggerStay (Collider collider)
	{
		if (onTriggerStay != null) {
			onTriggerStay(collider.gameObject);
		}
	}

	protected virtual void OnTriggerExit (Collider collider)
	{
		if (onTriggerExit != null) {
			onTriggerExit(collider.gameObject);
		}
	}

	protected virtual void OnCollisionEnter (Collision collision)
	{
		if (onTriggerEnter != null) {
			onTriggerEnter(collision.gameObject);
		}
	}

	protected virtual void OnCollisionStay (Collision collision)
	{
		if (onTriggerStay != null) {
			onTriggerStay(collision.gameObject);
		}
	}

	protected virtual void OnCollisionExit (Collision collision)
	{
		if (onTriggerExit != null) {
			onTriggerExit(collision.gameObject);
		}
	}
	#endregion
	#endregion

	#region properties
	BoxCollider m_BoxCollider;

	public BoxCollider boxCollider {
		get {
			if (null == m_BoxCollider) {
				m_BoxCollider = this.GetComponent<BoxCollider> ();
				if (null == m_BoxCollider) {
					m_BoxCollider = this.gameObject.AddComponent<BoxCollider> ();
				}
				m_BoxCollider.isTrigger = true;
			}
			return m_BoxCollider;
		}
	}
	#endregion

}
