/*
 * Drives a camera value between OutValue and InValue by a 0–1 timer that moves with its own
 * velocity. In the perfect zone, or in a straight zone when StraightIsPerfect is set, velocity
 * rises by InSpeed per second. After leaving, velocity falls by OutSpeed per second but stays at
 * or above zero until the hold counter, refilled from OutDelay or StraightDelay, reaches zero. The
 * subclasses then interpolate linearly by the returned timer.
 */
using UnityEngine;

public class PerfectZoneCameraAttrib<T>
{
	public float OutSpeed = 3.0f;
	public float InSpeed = 3.0f;
	
	public float OutDelay = 1.0f;
	
	public float LimitDamping = 3.0f;
	
	public T OutValue;
	public T InValue;

	public bool StraightIsPerfect;

	public float StraightDelay;
	
	private float Velocity;
	private float Timer;
	private float PerfectZoneTimer;
		
	public void Init()
	{
		this.Timer = 0.0f;
		this.Velocity = 0.0f;
	}
	
	protected float UpdateTimer(bool inPerfectZone, bool inStraightZone)
	{
		if (inPerfectZone)
		{
			this.PerfectZoneTimer = OutDelay;
			this.Velocity += InSpeed * Time.deltaTime;
			// Capping at (1 - Timer) * LimitDamping slows the approach to 1: at Timer 0.8 and
			// damping 3, velocity is at most 0.6.
			this.Velocity = Mathf.Min(this.Velocity, (1.0f - this.Timer) * this.LimitDamping);
		}
		else if(inStraightZone && this.StraightIsPerfect)
		{
			this.PerfectZoneTimer = this.StraightDelay;
			this.Velocity += InSpeed * Time.deltaTime;
			this.Velocity = Mathf.Min(this.Velocity, (1.0f - this.Timer) * this.LimitDamping);
		}
		else
		{
			this.PerfectZoneTimer -= Time.deltaTime;
			this.PerfectZoneTimer = Mathf.Max(this.PerfectZoneTimer, 0.0f);
			
			this.Velocity -= OutSpeed * Time.deltaTime;
			if(this.PerfectZoneTimer == 0.0f)
			{
				this.Velocity = Mathf.Max(this.Velocity, -this.Timer * this.LimitDamping);		
			}
			else
			{
				this.Velocity = Mathf.Max(this.Velocity, 0.0f);		
			}
		}
		
		this.Timer += this.Velocity * Time.deltaTime;
		this.Timer = Mathf.Clamp01(this.Timer);
		
		return this.Timer;
	}
}

[System.Serializable]
public class PerfectZoneCameraFloat : PerfectZoneCameraAttrib<float>
{
	public float Update(bool inPerfectZone, bool inStraightZone)
	{
		float PZAmount = UpdateTimer(inPerfectZone,inStraightZone);
		return this.OutValue + (this.InValue - this.OutValue) * PZAmount;
	}	
}

[System.Serializable]
public class PerfectZoneCameraColor : PerfectZoneCameraAttrib<Color>
{
	public Color Update(bool inPerfectZone, bool inStraightZone)
	{
		float PZAmount = UpdateTimer(inPerfectZone,inStraightZone);
		return this.OutValue + (this.InValue - this.OutValue) * PZAmount;
	}	
}   
