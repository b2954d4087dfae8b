using UnityEngine;
using System.Collections.Generic;

 /// <summary>
 /// Removes its own GameObject at startup on Android, Windows and Mac players whose flag is off.
 /// The iOS player and every other platform, editors included, keep it.
 /// </summary>
 public class QualityControl : MonoBehaviour {
	

	

	/// <summary>
	/// Lists store these by number, so renumbering changes saved selections. iPad5Gen and iPadAir1
	/// share 19 so older entries still match.
	/// </summary>
	public enum DeviceGeneration {
		#region Apple iPhone

        /// <summary>
        /// Unkown iPhone (including iPod and iPad)
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// First generation iPhone
        /// </summary>
		iPhone = 1,

        /// <summary>
        /// 2nd generation iPhone
        /// </summary>
		iPhone3G = 2,

        /// <summary>
        /// 3rd generation iPhone with S
        /// </summary>
		iPhone3GS = 3,

        /// <summary>
        /// First generation iPod touch
        /// </summary>
		iPodTouch1Gen = 4,

        /// <summary>
        /// 2nd generation iPod touch
        /// </summary>
		iPodTouch2Gen = 5,

        /// <summary>
        /// 3rd generation iPod touch
        /// </summary>
		iPodTouch3Gen = 6,

        /// <summary>
        /// 1st generation iPad
        /// </summary>
		iPad1Gen = 7,

        /// <summary>
        /// iPhone 4
        /// </summary>
		iPhone4 = 8,

        /// <summary>
        /// 4th generation iPod touch
        /// </summary>
		iPodTouch4Gen = 9,

        /// <summary>
        /// 2nd generation iPad
        /// </summary>
		iPad2Gen = 10,

        /// <summary>
        /// iPhone 4S
        /// </summary>
		iPhone4S = 11,

        /// <summary>
        /// 3rd generation iPad
        /// </summary>
		iPad3Gen = 12,

        /// <summary>
        /// iPhone 5
        /// </summary>
		iPhone5 = 13,

        /// <summary>
        /// 5th generation iPod touch
        /// </summary>
		iPodTouch5Gen = 14,

        /// <summary>
        /// iPad mini 1 gen
        /// </summary>
		iPadMini1Gen = 15,
		
		/// <summary>
		/// 4th generation iPad
		/// </summary>
		iPad4Gen = 16,

        /// <summary>
        /// iPhone 5C
        /// </summary>
		iPhone5C = 17,

        /// <summary>
        /// iPhone 5S
        /// </summary>
		iPhone5S = 18,

        /// <summary>
        /// iPad Air 1 (iPad 5 gen)
        /// </summary>
        [System.Obsolete("Please use iPadAir1 instead.")]
        iPad5Gen = 19,

        /// <summary>
        /// iPad Air 1 (iPad 5 gen)
        /// </summary>
        iPadAir1 = 19,

        /// <summary>
        /// iPad mini 2
        /// </summary>
        iPadMini2Gen = 20,

        /// <summary>
        /// iPhone 6
        /// </summary>
        iPhone6 = 21,

        /// <summary>
        /// iPhone 6 Plus
        /// </summary>
        iPhone6Plus = 22,

        /// <summary>
        /// iPad mini 3
        /// </summary>
        iPadMini3Gen = 23,

        /// <summary>
        /// iPad Air 2
        /// </summary>
        iPadAir2 = 24,

		#endregion
        //unknown known devices
        iPhoneUnknown = 10001,
        iPadUnknown = 10002,
        iPodTouchUnknown = 10003
    }

    [Tooltip("If enabled, then devices listed will delete the object.")]
    public bool iPhoneExclude = false;

    public List<DeviceGeneration> iPhoneEnabled = new List<DeviceGeneration>();

	/// <summary>
	/// These flags default to false, so on these players the object is removed unless its flag is
	/// set.
	/// </summary>
	public bool AndroidEnabled = false;
    public bool PCEnabled = false;
    public bool MacEnabled = false;

	void Awake () {
        // This is true for every iOS device, phones included. That branch does nothing, so the
        // object stays.
        bool isTablet = Application.platform == RuntimePlatform.IPhonePlayer;
        bool isMobile = Application.platform == RuntimePlatform.Android;
        bool isPc = Application.platform == RuntimePlatform.WindowsPlayer;
        bool isMac = Application.platform == RuntimePlatform.OSXPlayer;

        if (isTablet)
        {
            
        }
        else if (isMobile) {
			if(!AndroidEnabled){
				// Destroy is deferred until after the current frame's update, so components on
				// this object can still run this frame.
				Destroy(gameObject);
			}
		}
        else if (isPc) {
            if (!PCEnabled)
            {
                Destroy(gameObject);
            }
        }
        else if (isMac) {
            if (!MacEnabled)
            {
                Destroy(gameObject);
            }
        }
	
	}
}
