/*
 * Each frame stretches the two-point LineRenderer on this object from its own position to
 * lineRendererTarget.
 */
using UnityEngine;

public class HolderScript : MonoBehaviour 
{
	public Transform lineRendererTarget;
	private LineRenderer _lineRenderer;
	
	void Start () 
	{
		this._lineRenderer = this.gameObject.GetComponent<LineRenderer>();
		this._lineRenderer.SetVertexCount(2);	
	}
	
	void Update ()
	{
		this._lineRenderer.SetPosition(0, this.transform.position);
		this._lineRenderer.SetPosition(1, this.lineRendererTarget.position);
	}
	
}
