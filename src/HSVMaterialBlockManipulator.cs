/*
 * Each frame, copies the three shift sliders into the sprite renderer's property block, scaled to
 * -1..1, in the editor as well as in play.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(SpriteRenderer))]
[ExecuteInEditMode]
public class HSVMaterialBlockManipulator : MonoBehaviour
{
	SpriteRenderer mySpriteRenderer;
	MaterialPropertyBlock pb;
	[Range(-180, 180)]
	public float hShift;
	[Range(-100, 100)]
	public float sShift;
	[Range(-100, 100)]
	public float vShift;
	
	// Use this for initialization
	void Start ()
	{
		mySpriteRenderer = GetComponent<SpriteRenderer>();
		pb = new MaterialPropertyBlock();
	}
	
	void LateUpdate ()
	{
		mySpriteRenderer.GetPropertyBlock(pb);
		// Dividing by the slider's limit maps it to -1..1, so an hShift of 90 is sent as 0.5.
		pb.AddFloat("_HueShift", hShift / 180);
		pb.AddFloat("_SaturationShift", sShift / 100);
		pb.AddFloat("_VShift", vShift / 100);
		mySpriteRenderer.SetPropertyBlock(pb);
	}
}
