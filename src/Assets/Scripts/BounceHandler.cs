/*
 * Reflects registered IBouncable objects off the edges of the camera view. Each frame it compares
 * every object's position, inset by its size, with the orthographic half height and half width,
 * and flips any velocity component that points outward. After a bounce, an object is not bounced
 * again until it is fully back inside the bounds, so it cannot flip back and forth while outside.
 * Objects join through Register and leave through UnRegister or once they become null.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// singleton class that manages bouncing off invisible walls.
/// </summary>
public class BounceHandler : MonoBehaviour 
{
	public static BounceHandler instance;
	
	public class BouncableObject
	{
		public IBouncable obj;
		/// <summary>
		/// Starts true so a newly registered object can bounce immediately.
		/// </summary>
		public bool visibleSinceLastBounce = true;
		public bool removed = false;
		
		public BouncableObject(IBouncable obj)
		{	
			this.obj = obj;
		}
	}
	
	private List<BouncableObject> objects = new List<BouncableObject>();
	
	/// <summary>
	/// Half height and half width of the view in world units; the width uses the fixed target
	/// aspect, not the screen's.
	/// </summary>
	float h;
	float w;
	
	void Start () 
	{
		instance = this;
		
		h = MainScript.instance.mainCam.orthographicSize;
		
		w = h * CameraScript.targetaspect;
	}
	
	/// <summary>
	/// Registers the object.
	/// </summary>
	public void Register(IBouncable obj)
	{
		objects.Add(new BouncableObject(obj));	
	}
	
	/// <summary>
	/// UnRegisters the object.
	/// </summary>
	public void UnRegister(IBouncable obj)
	{
		foreach(BouncableObject o in objects)
		{
			if(o.obj == obj)
			{
				o.removed = true;	
			}
		}
	
		objects.RemoveAll(UnRegisteredObject);
	}
	 	
	private bool UnRegisteredObject(BouncableObject obj)
	{
		return obj.removed;
	}
	
	void Update () 
	{
		// Drops entries whose object has been destroyed, so GetPosition is never called on them.
		objects.RemoveAll(NullObjects);
		
		foreach(BouncableObject o in objects)
		{
			Vector3 position = o.obj.GetPosition();
			Vector3 velocity = o.obj.GetVelocity();
			Vector3 size = o.obj.GetSize();
			// The bounds are shrunk by the object's size; for example, h of 5 and size.y of 0.5
			// put the bounce line at plus or minus 4.5.
			float hc = (h - size.y);
			float wc = (w - size.x);
			
			if(o.visibleSinceLastBounce)
			{
				// Only velocity heading further out triggers a bounce, so an object already moving
				// back inward is left alone.
				if(position.y > hc && velocity.y > 0f || position.y < -hc && velocity.y < 0)
				{
					velocity.y *= -1f;
					
					o.visibleSinceLastBounce = false;
					
					o.obj.SetVelocity(velocity);
				}
				if(position.x > wc && velocity.x > 0f || position.x < -wc && velocity.x < 0)
				{
					velocity.x *= -1f;
					
					o.visibleSinceLastBounce = false;
					
					o.obj.SetVelocity(velocity);
				}
			}
			else
			{		
				if(position.y <= hc && position.y >= -hc && position.x <= wc && position.x >= -wc)
				{
					o.visibleSinceLastBounce = true;
				}
			}
		}
	}
	
	private bool NullObjects(BouncableObject obj)
	{
		return obj == null || obj.obj == null;
	}
}
