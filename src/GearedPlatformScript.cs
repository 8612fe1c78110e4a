/*
 * Builds a chain of links around two gears at Start by cloning the link template, then turns the
 * gears and the links together. setupLinkSprite first gives the template its sprites, initialSetup
 * lays the clones out along two straight sides and two edges into _links, and setupPercentage then
 * splits _links into a wall part and a stone part. Layout happens with the platform's z rotation
 * at zero and restored afterwards, and startAnimation, run one second later, repeats that
 * zero-then-restore around starting the iTween rotations.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GearedPlatformScript : MonoBehaviour 
{
	public bool changeDirection;
	public int rotationSpeed;
	/// <summary>
	/// Links per straight side, counting the template link; the spacing between them is the gear
	/// distance divided by sideNrOfBlocks-1.
	/// </summary>
	public int sideNrOfBlocks = 10;
	/// <summary>
	/// Links on each edge; with 5 the angle step is 180/6 = 30 degrees, giving turns of 30, 60 up
	/// to 150.
	/// </summary>
	public int edgeNrOfBlocks = 5;
	/// <summary>
	/// Percentage of _links shown as wall; Start clamps it to 0..100 and the remaining links become
	/// stone.
	/// </summary>
	public float wallPercent = 100f;
	public bool startAnimationOnPlay = true;
	
	public GameObject link;
	public GameObject gear1;
	public GameObject gear2;
	
	/// <summary>
	/// Wall children of every link in build order: first side, top edge, second side, bottom edge,
	/// so 2*sideNrOfBlocks + 2*edgeNrOfBlocks entries, e.g. 30 for 10 and 5.
	/// </summary>
	private List<GameObject> _links = new List<GameObject>();
	private float _midHeight;
	private float _initialZRotation;
	
	void Start()
	{
		wallPercent = Mathf.Clamp(wallPercent,0f,100f);
		// The sprites are set on the template before any clone is made, so every clone carries
		// them.
		setupLinkSprite();
		initialSetup();
		// Runs after initialSetup because the split needs the filled _links list.
		setupPercentage();
	}
	
	private void initialSetup()
	{
		// The z rotation is saved and zeroed so positions are laid out unrotated; resetRotation
		// puts it back at the end.
		Vector3 eulerAngles = this.transform.eulerAngles;
		_initialZRotation = eulerAngles.z;
		eulerAngles.z = 0f;
		this.transform.eulerAngles = eulerAngles;
		
		_midHeight = this.gear1.transform.localPosition.y;
		// Distance between gears split into sideNrOfBlocks-1 steps, e.g. gears 9 apart with 10
		// blocks give a gap of 1.
		float gap = this.gear1.transform.position.y - this.gear2.transform.position.y;
		gap /= sideNrOfBlocks-1;
		
		Vector3 gearedPosition = this.transform.position;
		//center
		GameObject centerLink = this.link.transform.Find("Wall").gameObject;
		// The template's own Wall is the first link; its WallScript is set before cloning, so
		// Instantiate copies startAnimationOnPlay false, the speed and the height into every
		// clone, which lets startAnimation start them all.
		WallScript scriptCenter = centerLink.GetComponent<WallScript>();
		scriptCenter.startAnimationOnPlay = false;
		scriptCenter.gearSpeed = this.rotationSpeed;
		scriptCenter.gearHight = this._midHeight;
		
		this._links.Add(centerLink);
		// Starts at 1 because the template holds position 0; links climb from y - _midHeight by
		// one gap each.
		for(int i=1; i<sideNrOfBlocks; i++)
		{
			Transform otherBlockTransform = Object.Instantiate(this.link.transform); 
			otherBlockTransform.parent = this.transform;
			
			Vector3 p = otherBlockTransform.position;
			p.x = gearedPosition.x;
			p.y = gearedPosition.y - _midHeight + gap*i;
			p.z = centerLink.transform.position.z;
			otherBlockTransform.position = p;
			
			GameObject linkObject = otherBlockTransform.transform.Find("Wall").gameObject;
			this._links.Add(linkObject); 
		}
		
		//right
		float edgeShift = 180F/(edgeNrOfBlocks+1);
		// Top edge: every link sits at y + _midHeight and is turned a further edgeShift, from
		// edgeShift up to 180 - edgeShift.
		for(int i=0; i<edgeNrOfBlocks; i++)
		{
			Transform otherBlockTransform = Object.Instantiate(this.link.transform); 
			otherBlockTransform.parent = this.transform;
			
			Vector3 p = otherBlockTransform.position;
			p.x = gearedPosition.x;
			p.y = gearedPosition.y + _midHeight;
			p.z = centerLink.transform.position.z;
			otherBlockTransform.position = p;
			
			Vector3 eulerAngle = otherBlockTransform.eulerAngles;
			eulerAngle.z = edgeShift*(i+1);
			otherBlockTransform.eulerAngles = eulerAngle;
			
			GameObject linkObject = otherBlockTransform.transform.Find("Wall").gameObject;
			this._links.Add(linkObject); 
		}
		
		//left
		gap = this.gear1.transform.position.y - this.gear2.transform.position.y;
		gap /= sideNrOfBlocks-1;
		// The second side runs downward from y + _midHeight with each link turned 180 degrees; it
		// starts at i = 0 since no template sits there.
		Vector3 leftRotation = new Vector3(0f,0f,180f);
		for(int i=0; i<sideNrOfBlocks; i++)
		{
			Transform otherBlockTransform = Object.Instantiate(this.link.transform); 
			otherBlockTransform.parent = this.transform;
			
			Vector3 p = otherBlockTransform.position;
			p.x = gearedPosition.x;
			p.y = gearedPosition.y + _midHeight - gap*i;
			p.z = centerLink.transform.position.z;
			otherBlockTransform.position = p;
			
			otherBlockTransform.eulerAngles = leftRotation;
			
			GameObject linkObject = otherBlockTransform.transform.Find("Wall").gameObject;
			this._links.Add(linkObject); 
		}
		
		// Bottom edge mirrors the top one at y - _midHeight, with its angles offset by 180.
		for(int i=0; i<edgeNrOfBlocks; i++)
		{
			Transform otherBlockTransform = Object.Instantiate(this.link.transform); 
			otherBlockTransform.parent = this.transform;
			
			Vector3 p = otherBlockTransform.position;
			p.x = gearedPosition.x;
			p.y = gearedPosition.y - _midHeight;
			p.z = centerLink.transform.position.z;
			otherBlockTransform.position = p;
			
			Vector3 eulerAngle = otherBlockTransform.eulerAngles;
			eulerAngle.z = 180f+(edgeShift*(i+1));
			otherBlockTransform.eulerAngles = eulerAngle;
			
			GameObject linkObject = otherBlockTransform.transform.Find("Wall").gameObject;
			this._links.Add(linkObject); 
		}
		
		// Putting the saved rotation back turns the whole built chain with the platform.
		resetRotation();
		if(startAnimationOnPlay)
		{
			// startAnimation runs one second later through Invoke by name.
			this.Invoke("startAnimation",1f);
		}
	}
	
	private void resetRotation()
	{
		Vector3 eulerAngles = this.transform.eulerAngles;
		eulerAngles.z = this._initialZRotation;
		this.transform.eulerAngles = eulerAngles;
	}
	private void startAnimation()
	{
		// Zeroed as in initialSetup while the tweens start, then restored at the end.
		Vector3 eulerAngles = this.transform.eulerAngles;
		eulerAngles.z = 0f;
		this.transform.eulerAngles = eulerAngles;
		
		if(this.changeDirection)
		{
			// Negates the stored speed, so every call flips the direction once more.
			this.rotationSpeed *= -1;
		}
		// Both gears loop a linear 10-second RotateBy around z by rotationSpeed, sharing one
		// argument table.
		Hashtable animArgs = iTween.Hash("easeType", "linear", "time", 10, "loopType", "loop", "x", 0, "y", 0, "z", this.rotationSpeed);
		iTween.RotateBy(this.gear1, animArgs);
		iTween.RotateBy(this.gear2, animArgs);
		
		for(int i=0; i<this._links.Count; i++)
		{
			GameObject centerLink = this._links[i];
			// Destroyed links compare equal to null in Unity and are skipped.
			if(centerLink == null)
			{
				continue;
			}
			
			WallScript scriptCenter = centerLink.GetComponent<WallScript>();
			// Only links whose startAnimationOnPlay is false, as set on the template and copied to
			// clones, are started here.
			if(!scriptCenter.startAnimationOnPlay)
			{
				scriptCenter.changeDirection = this.changeDirection;	
				scriptCenter.startAnimation();
			}
		}
		
		resetRotation();
	}
	
	void OnDestroy()
	{
		this._links.Clear();
	}
	
	private void setupLinkSprite()
	{
		// Cuts a 32 by 32 pixel region of the renderer material's texture into a sprite with
		// bottom-left pivot, 32 pixels per unit and extrude 4; the stone renderer below gets
		// another region the same way.
		Rect linkRect = new Rect(444f, 104f, 32f, 32f);
		Transform linkRenderWallTrans = this.link.transform.Find("linkRenderWall");
		SpriteRenderer renderWall = linkRenderWallTrans.GetComponent<SpriteRenderer>();
		Texture2D textureWall = (Texture2D)renderWall.material.mainTexture;
		renderWall.sprite = Sprite.Create(textureWall, linkRect, Vector2.zero, 32f, 4);
		renderWall.sprite.name = "link";
		
		linkRect = new Rect(240f, 274f, 32f, 32f);
		linkRenderWallTrans = this.link.transform.Find("linkRenderStone");
		renderWall = linkRenderWallTrans.GetComponent<SpriteRenderer>();
		textureWall = (Texture2D)renderWall.material.mainTexture;
		renderWall.sprite = Sprite.Create(textureWall, linkRect, Vector2.zero, 32f, 4);
		renderWall.sprite.name = "link";
	}
	
	private void setupPercentage()
	{
		// Links before limit show the wall sprite, the rest show stone and move to layer 12; e.g.
		// 50 percent of 30 links gives limit 15, and any fraction is dropped by the int cast.
		float wallNr = this.wallPercent / 100f * this._links.Count;
		int limit = (int)wallNr;
		
		for(int i=0; i<this._links.Count; i++)
		{
			GameObject obj = this._links[i];
			// The renderers are siblings of Wall under the link root, so they are looked up from
			// the parent.
			var renderWall = obj.transform.parent.FindChild("linkRenderWall");
			var renderStone = obj.transform.parent.FindChild("linkRenderStone");
			
			if(i < limit)
			{
				renderStone.gameObject.SetActive(false);
			}
			else
			{
				obj.layer = 12;
				renderWall.gameObject.SetActive(false);
			}
		}
	}
	
}
