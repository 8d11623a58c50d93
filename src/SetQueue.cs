/*
 * On each enable, writes _queue as the render queue of materials: every shared material of the
 * renderers on this object and its children, or only the Mater of each listed TrailManange when
 * that array is non-empty. A zero _queue leaves all materials unchanged.
 */
using UnityEngine;

public class SetQueue : MonoBehaviour
{
	public int					_queue;

	private Renderer[]			_render;

	public TrailManange[]		_trails;
	

	void OnEnable ()
	{
		SetRendererQueue ();
	}

	private void SetRendererQueue ()
	{
		if (_queue == 0) {
			return;
		}

		if (_trails == null || _trails.Length == 0) {

			_render = this.GetComponentsInChildren<Renderer>();
			
			for (int i = 0, max = _render.Length; i < max; i++) {
				SetRendererQueue (_render[i]);
			}
		} else {
			for (int i = 0, max = _trails.Length; i < max; i++) {
				SetRendererQueue (_trails[i]);
			}
		}
	}

	private void SetRendererQueue (Renderer render)
	{
		if (render != null) {
			for (int i = 0, max = render.sharedMaterials.Length; i < max; i++) {
				if (render.sharedMaterials[i] != null) {
					// Shared materials are the material assets themselves, so the new queue
					// reaches every renderer that uses them.
					render.sharedMaterials[i].renderQueue = _queue;
				}
			}
		}
	}

	private void SetRendererQueue (TrailManange trail)
	{
		if (trail != null && trail.Mater != null) {
			trail.Mater.renderQueue = _queue;
		}
	}
}
