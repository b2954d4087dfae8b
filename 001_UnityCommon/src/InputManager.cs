/*
 * Tracks up to ten pointers and turns Unity's per-frame input into press, drag and release records
 * that the query methods read. On desktop these are the three mouse buttons, elsewhere they are
 * finger IDs. Tick must run once per frame, and the static constructor registers it with
 * StaticUpdater. Each slot keeps a press record holding the start and latest position, a drag
 * record holding the last sampled position and the per-frame delta, and a release record holding
 * the position and the held duration. A time of float.MaxValue marks a slot that is not currently
 * pressed or dragged.
 */
using UnityCommon.Util;
using UnityEngine;

public static class InputManager
{
	/// <summary>
	/// Size of every slot array; the query methods return false or Vector2.zero for an index at or
	/// above it.
	/// </summary>
	private const int MAX_TOUCH = 10;

	private static bool Enabled_ = true;
	public static bool Enabled
	{
		get { return Enabled_; }
		set
		{
			// Reset runs only on an actual change, so a press in progress at the switch is dropped
			// rather than reported later.
			if( value != Enabled_ )
			{
				Reset();
				Enabled_ = value;
			}
		}
	}

	/// <summary>
	/// One sampled pointer state, where time means press time, drag sample time or held duration
	/// depending on which array holds it.
	/// </summary>
	private struct TouchEvent
	{
		public Vector2 position;
		public float time;
		public bool isNew;
	}

	/// <summary>
	/// Column 0 keeps the press start position and time; column 1 keeps the latest position while
	/// held, and GetTouchDown returns it during a drag.
	/// </summary>
	private static TouchEvent [,] Down
	{
		get;
		set;
	}
	/// <summary>
	/// Column 0 keeps the last sampled position and its time; column 1's position is the movement
	/// since the previous sample, e.g. previous (100,50) and current (110,45) give (10,-5).
	/// </summary>
	private static TouchEvent [,] Drag
	{
		get;
		set;
	}
	/// <summary>
	/// Position and held duration of the most recent release in each slot.
	/// </summary>
	private static TouchEvent [] Up
	{
		get;
		set;
	}

	static InputManager()
	{
		// Reset runs before registration so that the first Tick already finds float.MaxValue
		// markers in every slot.
		Reset();

		StaticUpdater.Add( "Input", Tick );
	}

	public static void Reset()
	{
		// Fresh arrays also zero every position and isNew flag.
		Down = new TouchEvent[MAX_TOUCH,2];
		Drag = new TouchEvent[MAX_TOUCH,2];
		Up = new TouchEvent[MAX_TOUCH];

		for( int i = 0; i < MAX_TOUCH; ++i )
		{
			Down[i,0].time = float.MaxValue;
			Down[i,0].time = float.MaxValue;
			Up[i].time = float.MaxValue;
			Drag[i,0].time = float.MaxValue;
			Drag[i,1].time = float.MaxValue;
		}
	}

	public static void Tick()
	{
		// While disabled the state stays as Reset left it when Enabled was switched off.
		if( !Enabled ) return;

		// Desktop platforms read mouse buttons 0-2 as slots 0-2; every other platform reads
		// touches keyed by fingerId.
		if( Application.platform == RuntimePlatform.OSXEditor ||
		    Application.platform == RuntimePlatform.OSXPlayer ||
		    Application.platform == RuntimePlatform.WindowsPlayer || 
			Application.platform == RuntimePlatform.WindowsEditor )
		{
			for( int i = 0; i < 3; ++i )
			{
				if( Input.GetMouseButtonDown(i) )
				{
					Down[i,0].isNew = true;
					Down[i,0].time = Time.time;
					Down[i,0].position = Input.mousePosition;
					Down[i,1].isNew = true;
					Down[i,1].time = Time.time;
					Down[i,1].position = Input.mousePosition;
					Drag[i,0].position = Input.mousePosition;
					Drag[i,1].position.x = 0;
					Drag[i,1].position.y = 0;

					// A new press clears the previous release and drag timing, so IsTouchDown and
					// GetTouchDown start from this press.
					Up[i].time = float.MaxValue;
					Drag[i,0].time = float.MaxValue;
					Drag[i,1].time = float.MaxValue;
					
				}
				else
				{
					Down[i,0].isNew = false;
					Down[i,1].isNew = false;
				}
				
				// The time check ignores a release whose press was never seen, such as one begun
				// before a Reset.
				if( Input.GetMouseButtonUp(i) && Down[i,0].time != float.MaxValue )
				{
					Up[i].isNew = true;
					// Up time is the held duration, e.g. pressed at 2.0 s and released at 2.5 s
					// gives 0.5.
					Up[i].time = Time.time - Down[i,0].time;
					Up[i].position = Input.mousePosition;
					Drag[i,1].position.x = Input.mousePosition.x - Drag[i,0].position.x;
					Drag[i,1].position.y = Input.mousePosition.y - Drag[i,0].position.y;
					Drag[i,0].position = Input.mousePosition;
					Down[i,0].time = float.MaxValue;
					Down[i,1].time = float.MaxValue;
					Drag[i,0].time = float.MaxValue;
					Drag[i,1].time = float.MaxValue;
				}
				else
				{
					Up[i].isNew = false;
				}
				
				// GetMouseButton is also true on the press frame, so drag timing is set in that
				// same frame with a zero delta.
				if( Input.GetMouseButton(i) )
				{
					Drag[i,0].time = Time.time;
					Drag[i,1].time = Drag[i,0].time;
					Drag[i,1].position.x = Input.mousePosition.x - Drag[i,0].position.x;
					Drag[i,1].position.y = Input.mousePosition.y - Drag[i,0].position.y;
					Drag[i,0].position = Input.mousePosition;
					Down[i,1].position = Input.mousePosition;
				}
			}
		}
		else
		{
			// Ended touches vanish from Input.touches, so release flags are cleared for all slots
			// up front instead of per touch.
			for( int i = 0; i < Up.Length; ++i )
			{
				Up[i].isNew = false;
			}
			
			for( int i = 0; i < Input.touches.Length; ++i )
			{
				Touch touch = Input.touches[i];
				// Slots are keyed by fingerId, not by position in the touches array, so a finger
				// keeps its slot while other fingers lift.
				int index = touch.fingerId;
				if( index >= MAX_TOUCH ) return;
				
				if( touch.phase == TouchPhase.Began )
				{
					Down[index,0].isNew = true;
					Down[index,0].time = Time.time;
					Down[index,0].position = touch.position;
					Down[index,1].isNew = true;
					Down[index,1].time = Time.time;
					Down[index, 1].position = touch.position;
					Drag[index,0].position = touch.position;
					Drag[index,1].position.x = 0;
					Drag[index,1].position.y = 0;
					
					Up[index].time = float.MaxValue;
					Drag[index,0].time = float.MaxValue;
					Drag[index,1].time = float.MaxValue;
					
				}
				else
				{
					Down[index,0].isNew = false;
					Down[index,1].isNew = false;
				}
				
				if( touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled )
				{
					Up[index].isNew = true;
					Up[index].time = Time.time - Down[index,0].time;
					Up[index].position = touch.position;
					Drag[index,1].position.x = touch.position.x - Drag[index,0].position.x;
					Drag[index,1].position.y = touch.position.y - Drag[index,0].position.y;
					Drag[index,0].position = touch.position;
					Down[index,0].time = float.MaxValue;
					Down[index,1].time = float.MaxValue;
					Drag[index,0].time = float.MaxValue;
					Drag[index,1].time = float.MaxValue;
				}
				else
				{
					Up[index].isNew = false;
				}
				
				// Stationary counts as a drag sample too, giving a zero delta while a finger
				// rests.
				if( touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary )
				{
					Drag[index,0].time = Time.time;
					Drag[index,1].time = Drag[index,0].time;
					Drag[index,1].position.x = touch.position.x - Drag[index,0].position.x;
					Drag[index,1].position.y = touch.position.y - Drag[index,0].position.y;
					Drag[index,0].position = touch.position;
					Down[index,1].position = touch.position;
				}
			}
		}
	}
	
	/// <summary>
	/// True from the press frame until the release frame, where Down time goes back to
	/// float.MaxValue.
	/// </summary>
	public static bool IsTouchDown( int index )
	{
		if( index >= MAX_TOUCH ) return false;
		return Down[index,0].time != float.MaxValue;
	}
	
	public static bool IsNewTouchDown( int index )
	{
		if( index >= MAX_TOUCH ) return false;
		return Down[index,0].isNew;
	}

	/// <summary>
	/// Returns the latest held position once a drag sample exists, otherwise the press position; on
	/// touch that means the press position until the first Moved or Stationary frame.
	/// </summary>
	public static Vector2 GetTouchDown( int index )
	{
		if( index >= MAX_TOUCH ) return Vector2.zero;
		if( Drag[index, 0].time != float.MaxValue )
		{
			return Down[index, 1].position;
		}
		else
		{
			return Down[index,0].position;
		}
	}

	public static Vector2 GetTouchDownStart( int index )
	{
		if( index >= MAX_TOUCH ) return Vector2.zero;
		return Down[index,0].position;
	}
	
	public static Vector2 GetTouchDown( int index, out float timeDown )
	{
		if( index >= MAX_TOUCH )
		{
			timeDown = 0;
			return Vector2.zero;
		}

		// With no active press Down time is float.MaxValue, so timeDown comes out as a large
		// negative number.
		timeDown = Time.time - Down[index, 0].time;
		if( Drag[index, 0].time != float.MaxValue )
		{
			return Down[index, 1].position;
		}
		else
		{
			return Down[index,0].position;
		}
	}

	/// <summary>
	/// Movement since the previous sample; after a release it keeps the final step until the next
	/// press zeroes it.
	/// </summary>
	public static Vector2 GetTouchDragDelta( int index )
	{
		if( index >= MAX_TOUCH ) return Vector2.zero;
		return Drag[index, 1].position;
	}

	/// <summary>
	/// Distance from the press start to the last sampled position, e.g. pressed at (100,50) and
	/// last at (130,40) gives (30,-10).
	/// </summary>
	public static Vector2 GetTouchDragTotal( int index )
	{
		if( index >= MAX_TOUCH ) return Vector2.zero;
		return Drag[index, 0].position - Down[index, 0].position;
	}
	
	public static bool IsNewTouchUp( int index )
	{
		if( index >= MAX_TOUCH ) return false;
		return Up[index].isNew;
	}
	
	public static Vector2 GetTouchUp( int index )
	{
		if( index >= MAX_TOUCH ) return Vector2.zero;
		return Up[index].position;
	}
	
	public static Vector2 GetTouchUp( int index, out float timeDown )
	{
		if( index >= MAX_TOUCH )
		{
			timeDown = 0;
			return Vector2.zero;
		}
		
		// This is how long the last release was held, not the time since it happened.
		timeDown = Up[index].time;
		return Up[index].position;
	}
	
	/// <summary>
	/// The return value is true only in the release frame, while the out values keep the last
	/// release until the next one overwrites them.
	/// </summary>
	public static bool GetTouchUp( int index, out float timeDown, out Vector2 down, out Vector2 up )
	{
		if( index >= MAX_TOUCH )
		{
			timeDown = 0;
			down = Vector2.zero;
			up = Vector2.zero;
			return false;
		}
		
		timeDown = Up[index].time;
		down = Down[index,0].position;
		up = Up[index].position;
		return Up[index].isNew;
	}
}
