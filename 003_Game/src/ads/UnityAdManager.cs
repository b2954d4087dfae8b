/*
 * Bridges the game to an Android ad-mediation layer written in Java. Static API methods forward to
 * private helpers that call static Java methods through JNI, and results come back either as
 * return values or as single-string messages to instance methods that raise static C# events. Each
 * JNI helper finds a Java class, looks up a static method by name and JNI signature, packs
 * arguments into a jvalue array, makes the call, then deletes the local references it created; any
 * exception is logged and turned into a default result. One GameObject is kept across scenes as
 * the singleton, and the static gameVolume is shared between ShowPlacement and the ad callbacks so
 * game audio is muted while an ad shows and restored afterwards.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;
using System.Linq;
using UnityCommon.Util;
using BELMEVEL;

namespace ads {
	
   
	/// <summary>
	/// Singleton MonoBehaviour that is also IResettable. The public API is static and needs no
	/// instance, but the callback handlers further down are instance methods, so they can only run
	/// on a live object. Each handler takes one string, so a sender must pack several fields into
	/// it, separated by '&amp;'.
	/// </summary>
	public class UnityAdManager : MonoBehaviour, IResettable {
        /// <summary>
        /// The events are static, so subscriptions belong to the class, not to an instance. They
        /// outlive an instance destroyed by OnReset and stay attached until removed. Each handler
        /// checks for null before invoking, so raising an event with no subscribers does nothing.
        /// </summary>
        public static event TapjoyCallback onTapjoyPointsReceived;
        public static event MediationSucceededCallback onMediationSucceeded;
        public static event MediationFailedCallback onMediationFailed;
        public static event AdDidFailLoadCallback onAdDidFailLoad;
        public static event AdDidFailShowCallback onAdDidFailShow;
        public static event AdDidLoadCallback onAdDidLoad;
        public static event AdDidShowCallback onAdDidShow;
        public static event AdDidDismissCallback onAdDidDismiss;
        public static event AdWasClickedCallback onAdWasClicked;
        public static event SendDeepLinkMsgCallback onSendDeepLinkMsg;
        public static event SendReportCallback onSendReport;

        /// <summary>
        /// NewsFlash success events receive the whole callback string as the placement. The failure
        /// events get placement and error text split from it.
        /// </summary>
        public static event NewsFlashDataDidLoadCallback onNewsFlashJsonDataDownloaded;
        public static event NewsFlashDataDidFailCallback onNewsFlashJsonDataFailed;
        public static event NewsFlashImagesDidLoadCallback onNewsFlashImageDataDownloaded;
        public static event NewsFlashImagesDidFailCallback onNewsFlashImageDataFailed;
        public static event NewsFlashImageDataDownloadCompleteCallback onNewsFlashImageDataDownloadComplete;

        public delegate void TapjoyCallback(int points);
        public delegate void MediationSucceededCallback();
        public delegate void MediationFailedCallback();
        public delegate void AdDidFailLoadCallback(string placement, string network, string eventName);
        public delegate void AdDidFailShowCallback(string placement, string network, string eventName);
        public delegate void AdDidLoadCallback(string placement, string network, string eventName);
        public delegate void AdDidShowCallback(string placement, string network, string eventName);
	    public delegate void AdDidDismissCallback(string placement, string network, string eventName);
        /// <summary>
        /// Only the click callback carries a fourth value, so adWasClicked needs four
        /// '&amp;'-separated fields in its message.
        /// </summary>
        public delegate void AdWasClickedCallback(string placement, string network, string eventName, string additionalData);
        /// <summary>
        /// queryDict is built by sendDeepLinkMsg from the "params" object of a JSON message, with
        /// every key and value cast to string.
        /// </summary>
        public delegate void SendDeepLinkMsgCallback(string action, Dictionary<string, string> queryDict);
        public delegate void SendReportCallback(string eventName, string key, string data);

        public delegate void NewsFlashDataDidLoadCallback(string placement);
        public delegate void NewsFlashDataDidFailCallback(string placement, string errorMsg);
        public delegate void NewsFlashImagesDidLoadCallback(string placement);
        public delegate void NewsFlashImagesDidFailCallback(string placement, string errorMsg);
        public delegate void NewsFlashImageDataDownloadCompleteCallback(string placement);
        
        /// <summary>
        /// Listener volume to restore after an ad fails or is dismissed. It is written by
        /// ShowPlacement and by adDidShow, and read by the failure and dismiss handlers. It starts
        /// at 1.0f, so a restore that runs before any save sets full volume.
        /// </summary>
        private static Single gameVolume = 1.0f;
        
        /// <summary>
        /// Set only by the first Awake. Unity's boolean test on a destroyed object yields false, so
        /// once OnReset destroys this object, the next instance's Awake finds no live Instance and
        /// takes its place.
        /// </summary>
        public static UnityAdManager Instance;

        #region - singleton callbacks Monobehaviour
        /// <summary>
        /// A second copy, for example from reloading a scene that contains the prefab, sees a live
        /// Instance and removes itself. Only the first copy receives the callbacks.
        /// </summary>
        void Awake() {
            if (Instance) {
                // DestroyImmediate removes the duplicate now rather than at the end of the frame.
                // The return keeps it from registering or overwriting Instance.
                DestroyImmediate(gameObject);
                return;
            } else {
                // Marks the object to survive scene loads and hands it to ResetHelper as an
                // IResettable before publishing it as Instance.
                DontDestroyOnLoad(gameObject);
                ResetHelper.Register(this);
                Instance = this;
            }
        }
        #endregion

        // Use this for initialization
        void Start() {
		
	    }

	    /// <summary>
	    /// Destroys the whole GameObject, callback receiver included. The static events and
	    /// gameVolume are not cleared and keep their values for the next instance.
	    /// </summary>
	    public void OnReset()
	    {
		    DestroyImmediate(gameObject);
	    }
			
		#region - API
		#region - Core
		/// <summary>
		/// Passes the consent flag unchanged to the Java mediator. A JNI failure is only logged, so
		/// the caller gets no sign that consent was not delivered.
		/// </summary>
		public static void GiveDataTrackingConsent(bool consent) {
			giveDataTrackingConsent(consent);
		}
        /// <summary>
        /// extraParams and paramsFromServer must not be null: the foreach and the Length check
        /// would throw NullReferenceException here, outside the helper's try block. Keys and values
        /// are appended without escaping, so a '=' or '&amp;' inside them reads as an extra
        /// separator.
        /// </summary>
        public static void GetMediationData(string userID, Dictionary<string, string> extraParams, string paramsFromServer="", bool autoClearOldData = true)
        {
            StringBuilder sb = new StringBuilder();

            foreach (KeyValuePair<string, string> KVP in extraParams)
            {
                sb.Append(KVP.Key);
                sb.Append("=");
                sb.Append(KVP.Value);
                sb.Append("&");
            }

            // If something is passed from the server, then append it, otherwise
            // trim off the last '&'
            if (paramsFromServer.Length > 0)
                sb.Append(paramsFromServer);
            else if (sb.Length > 0)
                sb.Length--;

            // Traces: {a:1, b:2} with no server params gives "a=1&b=2". The same pairs with server
            // params "c=3" give "a=1&b=2&c=3". No pairs with "c=3" gives "c=3", and nothing at all
            // gives "".
            getMediationData(userID, sb.ToString(), autoClearOldData);
        }
        /// <summary>
        /// Asks the Java mediator to clear its mediation data. A failure is only logged.
        /// </summary>
        public static void ClearMediationData() {
            clearMediationData();
        }
		/// <summary>
		/// paramsToSend defaults to an empty string and reaches Java unchanged as a second string
		/// argument.
		/// </summary>
		public static void LoadPlacement(string placement, string paramsToSend="") {
			loadPlacement(placement, paramsToSend);
		}
		/// <summary>
		/// requireLoad and requireLoadingIndicator are passed through to Java unchanged. Nothing is
		/// returned; the outcome is only seen through the ad events.
		/// </summary>
		public static void ShowPlacement(string placement, string paramsToSend="", bool requireLoad=true, bool requireLoadingIndicator=false) {         
			// Saved before the Java call. If the show fails, adDidFailShow restores the volume the
			// game had when the show was requested.
			gameVolume = AudioListener.volume;
		    showPlacement(placement, paramsToSend, requireLoad, requireLoadingIndicator);
		}
        #endregion

        #region - NewsFlash
        /// <summary>
        /// Unlike the placement calls, the NewsFlash load and show calls go to a separate Java
        /// news-flash class, not the mediator.
        /// </summary>
        public static void LoadNewsFlash(string placement, string extraDataForNetwork) {
            loadNewsFlash(placement, extraDataForNetwork);
        }

        public static void ShowNewsFlash(string placement) {
            showNewsFlash(placement);
        }

        /// <summary>
        /// id and index are passed as JNI ints with no range check on the C# side. Any validation
        /// happens in Java.
        /// </summary>
        public static void ShowNewsFlashById(string placement, int id) {
            showNewsFlashById(placement, id);
        }

        public static void ShowNewsFlashByIndex(string placement, int index) {
            showNewsFlashByIndex(placement, index);
        }

        /// <summary>
        /// With the default checkMediation=true, the mediator is asked first and the news-flash
        /// class only if the mediator answers false. Any JNI failure yields false.
        /// </summary>
        public static bool IsNewsFlashVideo(string placement, bool checkMediation = true) {
            return isNewsFlashVideo(placement, checkMediation);
        }
        #endregion

        #region Placement
        /// <summary>
        /// Returns an empty string when the JNI call throws, so an empty result can mean either no
        /// value or a failed call.
        /// </summary>
        public static string GetPlacementParameter(string placement, string paramKey) {
			return getPlacementParameter(placement, paramKey);
		}
		/// <summary>
		/// False both when the placement is not loaded and when the JNI call throws.
		/// </summary>
		public static bool IsPlacementLoaded(string placement) {
	   		return isPlacementLoaded(placement);
		}
		/// <summary>
		/// False both for an unknown placement and for a failed JNI call. The helper also logs each
		/// queried name.
		/// </summary>
		public static bool HasPlacement(string placement) {
            return hasPlacement(placement);
		}
        #endregion
		#region - Implements
		/// <summary>
		/// Forwards the network and action strings to the mediator's completeAction. A failure is
		/// only logged.
		/// </summary>
		public static void CompleteAction(string network, string action) {
		   completeAction(network, action);
		}
       	/// <summary>
       	/// Returns nothing. In this class the points reach C# only through sendTapjoyPoints, which
       	/// raises onTapjoyPointsReceived.
       	/// </summary>
       	public static void GetTapjoyPoints() {
            getTapjoyPoints();
        }
        /// <summary>
        /// Calls the deep-link Java class. In this class, deep-link data reaches C# only through
        /// sendDeepLinkMsg and onSendDeepLinkMsg.
        /// </summary>
        public static void HandleDeeplink() {
            handleDeepLink();
        }
        #endregion  
        #region - NativeAds
        /// <summary>
        /// Fetches the placement's JSON synchronously and wraps it. If the JNI call fails, the
        /// constructor receives an empty string, not null.
        /// </summary>
        public static NativeAdPlacement GetNativeAdPlacement(string placement) {

            // Get JSON String
            string json = getNativeAdPlacement(placement);
            // Logs the full JSON on every call.
            Debug.Log("json = " + json);
            
            return new NativeAdPlacement(json);
        }

        /// <summary>
        /// ad must not be null: its fields are read before the helper's try block, so a null ad
        /// throws NullReferenceException here and nothing is sent.
        /// </summary>
        public static void SendImpression(NativeAd ad) {
            // Get parms needed
            int id = ad.id;
            String placement = ad.placementName;

            // Send to mediation
            sendNativeAdImpression(id, placement);
        }

        /// <summary>
        /// Same flow as SendImpression, but the helper calls reportNativeAdClick.
        /// </summary>
        public static void SendClick(NativeAd ad) {
            // Get parms needed
            int id = ad.id;
            String placement = ad.placementName;

            // Send to mediation
            sendNativeAdClick(id, placement);
        }
        #endregion
        #endregion
        #region - native
        /// <summary>
        /// Template for the JNI helpers below. FindClass returns a local reference to the Java
        /// class, NewLocalRef adds a second one used for the lookup and the call, and both are
        /// deleted once the call returns. "(Z)V" is the JNI signature for one boolean parameter and
        /// a void return, and the boolean goes in the jvalue's z slot.
        /// </summary>
        private static void giveDataTrackingConsent(bool consent) {
            try {
                IntPtr classID = AndroidJNI.FindClass("com/rentalia/ads/SOLVEDEXMediator");
                IntPtr classObj = AndroidJNI.NewLocalRef(classID);

                IntPtr methodID = AndroidJNI.GetStaticMethodID(classObj, "giveDataTrackingConsent", "(Z)V");
                jvalue[] param = new jvalue[1];
                param[0].z = consent;
                AndroidJNI.CallStaticVoidMethod(classObj, methodID, param);

                // Both class references are released explicitly as soon as the call is done, not
                // left for the JVM.
                AndroidJNI.DeleteLocalRef(classID);
                AndroidJNI.DeleteLocalRef(classObj);
            } catch(Exception e) {
                Debug.LogFormat("Native Java Exception: {0}", e.Message);
            }
        }

        /// <summary>
        /// Signature "(Ljava/lang/String;Ljava/lang/String;Z)V": two Java strings and a boolean,
        /// returning void. The argument order must match the jvalue slots exactly.
        /// </summary>
        private static void getMediationData(string userID, string paramsToSend, bool autoClearOldData) {
            try {
                IntPtr classID = AndroidJNI.FindClass("com/rentalia/ads/SOLVEDEXMediator");
                IntPtr classObj = AndroidJNI.NewLocalRef(classID);

                IntPtr methodID = AndroidJNI.GetStaticMethodID(classObj, "getMediationData", "(Ljava/lang/String;Ljava/lang/String;Z)V");
                jvalue[] param = new jvalue[3];
                // NewStringUTF creates Java string objects held by local references. They are
                // deleted only after CallStaticVoidMethod; deleting them earlier would hand Java
                // released references.
                param[0].l = AndroidJNI.NewStringUTF(userID);
                param[1].l = AndroidJNI.NewStringUTF(paramsToSend);
                param[2].z = autoClearOldData;
                AndroidJNI.CallStaticVoidMethod(classObj, methodID, param);

                AndroidJNI.DeleteLocalRef(param[0].l);
                AndroidJNI.DeleteLocalRef(param[1].l);
                AndroidJNI.DeleteLocalRef(classID);
                AndroidJNI.DeleteLocalRef(classObj);
            } catch(Exception e) {
                Debug.LogFormat("Native Java Exception: {0}", e.Message);
            }
        }

        /// <summary>
        /// Returns the JSON text produced by Java, or string.Empty if any JNI step throws.
        /// </summary>
        private static string getNativeAdPlacement(string placement) {
            string json = string.Empty;

            try {
                IntPtr classId = AndroidJNI.FindClass("com/rentalia/ads/SOLVEDEXMediator");
                IntPtr clazz = AndroidJNI.NewLocalRef(classId);

                IntPtr methodId = AndroidJNI.GetStaticMethodID(clazz, "getNativePlacementJson", "(Ljava/lang/String;)Ljava/lang/String;");
                jvalue[] param = new jvalue[1];
                param[0].l = AndroidJNI.NewStringUTF(placement);
                // CallStaticStringMethod turns the returned Java string into a C# string, so no
                // Java reference for the result is left to delete.
                json = AndroidJNI.CallStaticStringMethod(clazz, methodId, param);

                AndroidJNI.DeleteLocalRef(param[0].l);
                AndroidJNI.DeleteLocalRef(classId);
                AndroidJNI.DeleteLocalRef(clazz);
            } catch (Exception e) {

                Debug.LogFormat("Native Java Exception: {0}", e.Message);
                json = string.Empty;
            }

            return json;
        }

        /// <summary>
        /// Returns the bytes of the Java byte[] from getNativeMainImgData. The result is null when
        /// Java returns null or when a JNI step throws.
        /// </summary>
        private static byte[] getNativeAdMainImg(string placement) {
            byte[] img = null;
            
            try {
                IntPtr classId = AndroidJNI.FindClass("com/rentalia/ads/SOLVEDEXMediator");
                IntPtr clazz = AndroidJNI.NewLocalRef(classId);

                IntPtr methodId = AndroidJNI.GetStaticMethodID(clazz, "getNativeMainImgData", "(Ljava/lang/String;)[B");
                jvalue[] param = new jvalue[1];
                param[0].l = AndroidJNI.NewStringUTF(placement);
                IntPtr ptrImg = AndroidJNI.CallStaticObjectMethod(clazz, methodId, param);

                // IntPtr.Zero is a Java null. Conversion to a managed byte[] happens only for a
                // real array.
                if (ptrImg != IntPtr.Zero)
                    img = AndroidJNIHelper.ConvertFromJNIArray<byte[]>(ptrImg);

                AndroidJNI.DeleteLocalRef(param[0].l);
                AndroidJNI.DeleteLocalRef(classId);
                AndroidJNI.DeleteLocalRef(clazz);
            } catch (Exception e) {

                Debug.LogFormat("Native Java Exception: {0}", e.Message);
                img = null;
            }

            return img;
        }

        /// <summary>
        /// Same flow as getNativeAdMainImg, but reads getNativeIconImgData.
        /// </summary>
        private static byte[] getNativeAdIconImg(string placement) {
            byte[] img = null;

            try {
                IntPtr classId = AndroidJNI.FindClass("com/rentalia/ads/SOLVEDEXMediator");
                IntPtr clazz = AndroidJNI.NewLocalRef(classId);

                IntPtr methodId = AndroidJNI.GetStaticMethodID(clazz, "getNativeIconImgData", "(Ljava/lang/String;)[B");
                jvalue[] param = new jvalue[1];
                param[0].l = AndroidJNI.NewStringUTF(placement);
                IntPtr ptrImg = AndroidJNI.CallStaticObjectMethod(clazz, methodId, param);

                if (ptrImg != IntPtr.Zero)
                    img = AndroidJNIHelper.ConvertFromJNIArray<byte[]>(ptrImg);

                AndroidJNI.DeleteLocalRef(param[0].l);
                AndroidJNI.DeleteLocalRef(classId);
                AndroidJNI.DeleteLocalRef(clazz);
            } catch (Exception e) {

                Debug.LogFormat("Native Java Exception: {0}", e.Message);
                img = null;
            }

            return img;
        }

        /// <summary>
        /// "(ILjava/lang/String;)V" takes an int then a string. The ad id goes in the jvalue's i
        /// slot and the placement in its l slot.
        /// </summary>
        private static void sendNativeAdImpression(int id, string placement) {
            try {
                IntPtr classId = AndroidJNI.FindClass("com/rentalia/ads/SOLVEDEXMediator");
                IntPtr clazz = AndroidJNI.NewLocalRef(classId);

                IntPtr methodId = AndroidJNI.GetStaticMethodID(clazz, "reportNativeAdImpression", "(ILjava/lang/String;)V");
                jvalue[] param = new jvalue[2];
                param[0].i = id;
                param[1].l = AndroidJNI.NewStringUTF(placement);
                AndroidJNI.CallStaticVoidMethod(clazz, methodId, param);

                // Only slot 1 holds a reference. The int in slot 0 is a plain value and needs no
                // DeleteLocalRef.
                AndroidJNI.DeleteLocalRef(param[1].l);
                AndroidJNI.DeleteLocalRef(classId);
                AndroidJNI.DeleteLocalRef(clazz);
            } catch (Exception e) {
                Debug.LogFormat("Native Java Exception: {0}", e.Message);
            }
        }

        /// <summary>
        /// Same call shape as sendNativeAdImpression, but the Java method is reportNativeAdClick.
        /// </summary>
        private static void sendNativeAdClick(int id, string placement) {
            try {
                IntPtr classId = AndroidJNI.FindClass("com/rentalia/ads/SOLVEDEXMediator");
                IntPtr clazz = AndroidJNI.NewLocalRef(classId);

                IntPtr methodId = AndroidJNI.GetStaticMethodID(clazz, "reportNativeAdClick", "(ILjava/lang/String;)V");
                jvalue[] param = new jvalue[2];
                param[0].i = id;
                param[1].l = AndroidJNI.NewStringUTF(placement);
                AndroidJNI.CallStaticVoidMethod(clazz, methodId, param);

                AndroidJNI.DeleteLocalRef(param[1].l);
                AndroidJNI.DeleteLocalRef(classId);
                AndroidJNI.DeleteLocalRef(clazz);
            } catch (Exception e) {
                Debug.LogFormat("Native Java Exception: {0}", e.Message);
            }
        }

        /// <summary>
        /// "()V" takes no arguments, so an empty jvalue array is passed.
        /// </summary>
        private static void clearMediationData() {
            try {
                IntPtr classID = AndroidJNI.FindClass("com/rentalia/ads/SOLVEDEXMediator");
                IntPtr classObj = AndroidJNI.NewLocalRef(classID);

                IntPtr methodID = AndroidJNI.GetStaticMethodID(classObj, "clearMediationData", "()V");
                jvalue[] param = new jvalue[0];
                AndroidJNI.CallStaticVoidMethod(classObj, methodID, param);

                AndroidJNI.DeleteLocalRef(classID);
                AndroidJNI.DeleteLocalRef(classObj);
            } catch(Exception e) {
                Debug.LogFormat("Native Java Exception: {0}", e.Message);
            }
        }

        /// <summary>
        /// Two strings, placement then extra network data, forwarded to the mediator's
        /// loadPlacement.
        /// </summary>
        private static void loadPlacement(string placement, string extraDataForNetwork) {
            try {
                IntPtr classID = AndroidJNI.FindClass("com/rentalia/ads/SOLVEDEXMediator");
                IntPtr classObj = AndroidJNI.NewLocalRef(classID);

                IntPtr methodID = AndroidJNI.GetStaticMethodID(classObj, "loadPlacement", "(Ljava/lang/String;Ljava/lang/String;)V");
                jvalue[] param = new jvalue[2];
                param[0].l = AndroidJNI.NewStringUTF(placement);
                param[1].l = AndroidJNI.NewStringUTF(extraDataForNetwork);
                AndroidJNI.CallStaticVoidMethod(classObj, methodID, param);

                AndroidJNI.DeleteLocalRef(param[0].l);
                AndroidJNI.DeleteLocalRef(param[1].l);
                AndroidJNI.DeleteLocalRef(classID);
                AndroidJNI.DeleteLocalRef(classObj);
            } catch(Exception e) {
                Debug.LogFormat("Native Java Exception: {0}", e.Message);
            }
        }

        /// <summary>
        /// "ZZ" at the end of the signature means two booleans after the two strings. requireLoad
        /// goes in slot 2 and requireLoadingIndicator in slot 3.
        /// </summary>
        private static void showPlacement(string placement, string extraDataForNetwork, bool requireLoad, bool requireLoadingIndicator) {
            try {
                IntPtr classID = AndroidJNI.FindClass("com/rentalia/ads/SOLVEDEXMediator");
                IntPtr classObj = AndroidJNI.NewLocalRef(classID);

                IntPtr methodID = AndroidJNI.GetStaticMethodID(classObj, "showPlacement", "(Ljava/lang/String;Ljava/lang/String;ZZ)V");
                jvalue[] param = new jvalue[4];
                param[0].l = AndroidJNI.NewStringUTF(placement);
                param[1].l = AndroidJNI.NewStringUTF(extraDataForNetwork);
                param[2].z = requireLoad;
                param[3].z = requireLoadingIndicator;
                AndroidJNI.CallStaticVoidMethod(classObj, methodID, param);

                AndroidJNI.DeleteLocalRef(param[0].l);
                AndroidJNI.DeleteLocalRef(param[1].l);
                AndroidJNI.DeleteLocalRef(classID);
                AndroidJNI.DeleteLocalRef(classObj);
            } catch(Exception e) {
                Debug.LogFormat("Native Java Exception: {0}", e.Message);
            }
        }

        /// <summary>
        /// Same call shape as loadPlacement, but aimed at the news-flash Java class.
        /// </summary>
        public static void loadNewsFlash(string placement, string extraDataForNetwork) {
            try {
                IntPtr classID = AndroidJNI.FindClass("com/rentalia/ads/SOLVEDEXNewsFlash");
                IntPtr classObj = AndroidJNI.NewLocalRef(classID);

                IntPtr methodID = AndroidJNI.GetStaticMethodID(classObj, "loadNewsFlash", "(Ljava/lang/String;Ljava/lang/String;)V");
                jvalue[] param = new jvalue[2];
                param[0].l = AndroidJNI.NewStringUTF(placement);
                param[1].l = AndroidJNI.NewStringUTF(extraDataForNetwork);
                AndroidJNI.CallStaticVoidMethod(classObj, methodID, param);

                AndroidJNI.DeleteLocalRef(param[0].l);
                AndroidJNI.DeleteLocalRef(param[1].l);
                AndroidJNI.DeleteLocalRef(classID);
                AndroidJNI.DeleteLocalRef(classObj);
            } catch(Exception e) {
                Debug.LogFormat("Native Java Exception: {0}", e.Message);
            }
        }
        
        /// <summary>
        /// One string argument. The placement reference is deleted after the call.
        /// </summary>
        private static void showNewsFlash(string placement) {
            try {
                IntPtr classID = AndroidJNI.FindClass("com/rentalia/ads/SOLVEDEXNewsFlash");
                IntPtr classObj = AndroidJNI.NewLocalRef(classID);

                IntPtr methodID = AndroidJNI.GetStaticMethodID(classObj, "showNewsFlash", "(Ljava/lang/String;)V");
                jvalue[] param = new jvalue[1];
                param[0].l = AndroidJNI.NewStringUTF(placement);
                AndroidJNI.CallStaticVoidMethod(classObj, methodID, param);

                AndroidJNI.DeleteLocalRef(param[0].l);
                AndroidJNI.DeleteLocalRef(classID);
                AndroidJNI.DeleteLocalRef(classObj);
            } catch(Exception e) {
                Debug.LogFormat("Native Java Exception: {0}", e.Message);
            }
        }
        
        /// <summary>
        /// Signature "(Ljava/lang/String;I)V": placement, then the index as an int in the i slot.
        /// </summary>
        private static void showNewsFlashByIndex(string placement, int index) {
            try {
                IntPtr classID = AndroidJNI.FindClass("com/rentalia/ads/SOLVEDEXNewsFlash");
                IntPtr classObj = AndroidJNI.NewLocalRef(classID);

                IntPtr methodID = AndroidJNI.GetStaticMethodID(classObj, "showNewsFlashByIndex", "(Ljava/lang/String;I)V");
                jvalue[] param = new jvalue[2];
                param[0].l = AndroidJNI.NewStringUTF(placement);
                param[1].i = index;
                AndroidJNI.CallStaticVoidMethod(classObj, methodID, param);

                AndroidJNI.DeleteLocalRef(param[0].l);
                AndroidJNI.DeleteLocalRef(classID);
                AndroidJNI.DeleteLocalRef(classObj);
            } catch(Exception e) {
                Debug.LogFormat("Native Java Exception: {0}", e.Message);
            }
        }

        /// <summary>
        /// Same shape as showNewsFlashByIndex. The int is passed to showNewsFlashById instead.
        /// </summary>
        private static void showNewsFlashById(string placement, int id) {
            try {
                IntPtr classID = AndroidJNI.FindClass("com/rentalia/ads/SOLVEDEXNewsFlash");
                IntPtr classObj = AndroidJNI.NewLocalRef(classID);

                IntPtr methodID = AndroidJNI.GetStaticMethodID(classObj, "showNewsFlashById", "(Ljava/lang/String;I)V");
                jvalue[] param = new jvalue[2];
                param[0].l = AndroidJNI.NewStringUTF(placement);
                param[1].i = id;
                AndroidJNI.CallStaticVoidMethod(classObj, methodID, param);

                AndroidJNI.DeleteLocalRef(param[0].l);
                AndroidJNI.DeleteLocalRef(classID);
                AndroidJNI.DeleteLocalRef(classObj);
            } catch(Exception e) {
                Debug.LogFormat("Native Java Exception: {0}", e.Message);
            }
        }

        /// <summary>
        /// Two-step check. Trace: checkMediation=true with the mediator answering true returns true
        /// without asking the news-flash class. Mediator false falls through to the news-flash
        /// class. checkMediation=false skips the mediator entirely.
        /// </summary>
        private static bool isNewsFlashVideo(string placement, bool checkMediation) {
            try {
                if (checkMediation) {
                    IntPtr classID = AndroidJNI.FindClass("com/rentalia/ads/SOLVEDEXMediator");
                    IntPtr classObj = AndroidJNI.NewLocalRef(classID);

                    IntPtr methodID = AndroidJNI.GetStaticMethodID(classObj, "isNewsFlashVideo", "(Ljava/lang/String;Z)Z");
                    jvalue[] param = new jvalue[2];
                    param[0].l = AndroidJNI.NewStringUTF(placement);
                    // Inside this branch the flag is always true, so the mediator always receives
                    // true.
                    param[1].z = checkMediation;
                    bool isVideo = AndroidJNI.CallStaticBooleanMethod(classObj, methodID, param);

                    AndroidJNI.DeleteLocalRef(param[0].l);
                    AndroidJNI.DeleteLocalRef(classID);
                    AndroidJNI.DeleteLocalRef(classObj);

                    // Returns before the second lookup, so the news-flash class is not asked once
                    // the mediator reports video.
                    if (isVideo)
                        return true;
                }

                // Reached when checkMediation is false or the mediator returned false. The same
                // flag is passed on in slot 1.
                IntPtr classIDNF = AndroidJNI.FindClass("com/rentalia/ads/SOLVEDEXNewsFlash");
                IntPtr classObjNF = AndroidJNI.NewLocalRef(classIDNF);

                IntPtr methodIDNF = AndroidJNI.GetStaticMethodID(classObjNF, "isNewsFlashVideo", "(Ljava/lang/String;Z)Z");
                jvalue[] paramNF = new jvalue[2];
                paramNF[0].l = AndroidJNI.NewStringUTF(placement);
                paramNF[1].z = checkMediation;
                bool isVideoNF = AndroidJNI.CallStaticBooleanMethod(classObjNF, methodIDNF, paramNF);

                AndroidJNI.DeleteLocalRef(paramNF[0].l);
                AndroidJNI.DeleteLocalRef(classIDNF);
                AndroidJNI.DeleteLocalRef(classObjNF);

                return isVideoNF;
            } catch(Exception e) {
                Debug.LogFormat("Native Java Exception: {0}", e.Message);
            }

            // Reached only after an exception, because both successful paths return from inside
            // the try.
            return false;
        }

        /// <summary>
        /// Single-string query to the mediator's isPlacementLoaded. The boolean result is returned
        /// after the references are freed.
        /// </summary>
        private static bool isPlacementLoaded(string placement) {
            try {
                IntPtr classID = AndroidJNI.FindClass("com/rentalia/ads/SOLVEDEXMediator");
                IntPtr classObj = AndroidJNI.NewLocalRef(classID);

                IntPtr methodID = AndroidJNI.GetStaticMethodID(classObj, "isPlacementLoaded", "(Ljava/lang/String;)Z");
                jvalue[] param = new jvalue[1];
                param[0].l = AndroidJNI.NewStringUTF(placement);
                bool result = AndroidJNI.CallStaticBooleanMethod(classObj, methodID, param);

                AndroidJNI.DeleteLocalRef(param[0].l);
                AndroidJNI.DeleteLocalRef(classID);
                AndroidJNI.DeleteLocalRef(classObj);

                return result;
            } catch(Exception e) {
                Debug.LogFormat("Native Java Exception: {0}", e.Message);
            }

            return false;
        }

        /// <summary>
        /// Same shape as isPlacementLoaded, calling hasPlacement instead.
        /// </summary>
        private static bool hasPlacement(string placement) {
            try {
                Debug.Log("UnityAdManager.hasPlacement() placement = " + placement);
                IntPtr classID = AndroidJNI.FindClass("com/rentalia/ads/SOLVEDEXMediator");
                IntPtr classObj = AndroidJNI.NewLocalRef(classID);

                IntPtr methodID = AndroidJNI.GetStaticMethodID(classObj, "hasPlacement", "(Ljava/lang/String;)Z");
                jvalue[] param = new jvalue[1];
                param[0].l = AndroidJNI.NewStringUTF(placement);
                bool result = AndroidJNI.CallStaticBooleanMethod(classObj, methodID, param);

                AndroidJNI.DeleteLocalRef(param[0].l);
                AndroidJNI.DeleteLocalRef(classID);
                AndroidJNI.DeleteLocalRef(classObj);

                return result;
            } catch(Exception e) {
                Debug.LogFormat("Native Java Exception: {0}", e.Message);
            }

            return false;
        }

        /// <summary>
        /// Two strings in, one string out. On an exception the result is reset to string.Empty.
        /// </summary>
        private static string getPlacementParameter(string placement, string paramKey) {
            string result = string.Empty;

            try {
                IntPtr classID = AndroidJNI.FindClass("com/rentalia/ads/SOLVEDEXMediator");
                IntPtr classObj = AndroidJNI.NewLocalRef(classID);

                IntPtr methodID = AndroidJNI.GetStaticMethodID(classObj, "getPlacementParameter", "(Ljava/lang/String;Ljava/lang/String;)Ljava/lang/String;");
                jvalue[] param = new jvalue[2];
                param[0].l = AndroidJNI.NewStringUTF(placement);
                param[1].l = AndroidJNI.NewStringUTF(paramKey);
                result = AndroidJNI.CallStaticStringMethod(classObj, methodID, param);

                AndroidJNI.DeleteLocalRef(param[0].l);
                AndroidJNI.DeleteLocalRef(param[1].l);
                AndroidJNI.DeleteLocalRef(classID);
                AndroidJNI.DeleteLocalRef(classObj);
            } catch (Exception e) {
                Debug.LogFormat("Native Java Exception: {0}", e.Message);
                result = string.Empty;
            }

            return result;
        }

        /// <summary>
        /// Sends a report type and placement to the reporter Java class's createSuperReport.
        /// </summary>
        private static void createReport(string reportType, string placement) {
            try {
                IntPtr classID = AndroidJNI.FindClass("com/rentalia/ads/SOLVEDEXReporter");
                IntPtr classObj = AndroidJNI.NewLocalRef(classID);

                IntPtr methodID = AndroidJNI.GetStaticMethodID(classObj, "createSuperReport", "(Ljava/lang/String;Ljava/lang/String;)V");
                jvalue[] param = new jvalue[2];
                param[0].l = AndroidJNI.NewStringUTF(reportType);
                param[1].l = AndroidJNI.NewStringUTF(placement);
                AndroidJNI.CallStaticVoidMethod(classObj, methodID, param);

                AndroidJNI.DeleteLocalRef(param[0].l);
                AndroidJNI.DeleteLocalRef(param[1].l);
                AndroidJNI.DeleteLocalRef(classID);
                AndroidJNI.DeleteLocalRef(classObj);
            } catch(Exception e) {
                Debug.LogFormat("Native Java Exception: {0}", e.Message);
            }
        }

        /// <summary>
        /// Network and action strings go to the mediator's completeAction in that order.
        /// </summary>
        private static void completeAction(string network, string action) {
            try {
                IntPtr classID = AndroidJNI.FindClass("com/rentalia/ads/SOLVEDEXMediator");
                IntPtr classObj = AndroidJNI.NewLocalRef(classID);

                IntPtr methodID = AndroidJNI.GetStaticMethodID(classObj, "completeAction", "(Ljava/lang/String;Ljava/lang/String;)V");
                jvalue[] param = new jvalue[2];
                param[0].l = AndroidJNI.NewStringUTF(network);
                param[1].l = AndroidJNI.NewStringUTF(action);
                AndroidJNI.CallStaticVoidMethod(classObj, methodID, param);

                AndroidJNI.DeleteLocalRef(param[0].l);
                AndroidJNI.DeleteLocalRef(param[1].l);
                AndroidJNI.DeleteLocalRef(classID);
                AndroidJNI.DeleteLocalRef(classObj);
            } catch(Exception e) {
                Debug.LogFormat("Native Java Exception: {0}", e.Message);
            }
        }
        
        /// <summary>
        /// No arguments and no return value.
        /// </summary>
        private static void getTapjoyPoints() {
            try {
                IntPtr classID = AndroidJNI.FindClass("com/rentalia/ads/SOLVEDEXMediator");
                IntPtr classObj = AndroidJNI.NewLocalRef(classID);

                IntPtr methodID = AndroidJNI.GetStaticMethodID(classObj, "getTapjoyPoints", "()V");
                jvalue[] param = new jvalue[0];
                AndroidJNI.CallStaticVoidMethod(classObj, methodID, param);

                AndroidJNI.DeleteLocalRef(classID);
                AndroidJNI.DeleteLocalRef(classObj);
            } catch(Exception e) {
                Debug.LogFormat("Native Java Exception: {0}", e.Message);
            }
        }

        /// <summary>
        /// Same shape as getTapjoyPoints, but aimed at the deep-link Java class.
        /// </summary>
        private static void handleDeepLink() {
            try {
                IntPtr classID = AndroidJNI.FindClass("com/rentalia/ads/SOLVEDEXDeepLink");
                IntPtr classObj = AndroidJNI.NewLocalRef(classID);

                IntPtr methodID = AndroidJNI.GetStaticMethodID(classObj, "handleDeepLink", "()V");
                jvalue[] param = new jvalue[0];
                AndroidJNI.CallStaticVoidMethod(classObj, methodID, param);

                AndroidJNI.DeleteLocalRef(classID);
                AndroidJNI.DeleteLocalRef(classObj);
            } catch(Exception e) {
                Debug.LogFormat("Native Java Exception: {0}", e.Message);
            }
        }
        #endregion
		#region - callbacks
        #region - mediation
        /// <summary>
        /// Convert.ToInt32 on a string parses decimal text: "150" gives 150, a null string gives 0,
        /// non-numeric text throws FormatException, and a value beyond int range throws
        /// OverflowException. None of these are caught here.
        /// </summary>
        void sendTapjoyPoints(string pointsTotal) {
            int pointsInt = Convert.ToInt32(pointsTotal);
            Debug.Log("sending tapjoy points: " + pointsInt);
            if(onTapjoyPointsReceived != null) onTapjoyPointsReceived.Invoke(pointsInt);
        }
        /// <summary>
        /// The string argument is not used. Success and failure are signalled by which handler
        /// receives the message.
        /// </summary>
        void mediationFailed(string param) {
            Debug.Log("mediation failed");
            if(onMediationFailed != null) onMediationFailed.Invoke();
        }
        void mediationSucceeded(string param) {
            Debug.Log("mediation succeeded");
            if(onMediationSucceeded != null) onMediationSucceeded.Invoke();
        }
        #endregion
        #region - ads
        /// <summary>
        /// Expects "placement&amp;network&amp;eventName", for example "p&amp;n&amp;e". The split
        /// runs before the subscriber check, so a message with fewer than three fields throws
        /// IndexOutOfRangeException even when nobody is subscribed.
        /// </summary>
        void adDidFailLoad(string param) {
            Debug.Log("ad did fail: " + param);
            // Restores the volume saved by ShowPlacement or adDidShow.
            AudioListener.volume = gameVolume;
            string[] tokens = param.Split('&');
            if(onAdDidFailLoad != null) onAdDidFailLoad.Invoke(tokens[0], tokens[1], tokens[2]);
        }
        void adDidFailShow(string param) {
            Debug.Log("ad did fail: " + param);
            AudioListener.volume = gameVolume;
            string[] tokens = param.Split('&');
            if(onAdDidFailShow != null) onAdDidFailShow.Invoke(tokens[0], tokens[1], tokens[2]);
        }
        /// <summary>
        /// Only placement and network are read; eventName is passed as an empty string. A message
        /// still needs at least two fields.
        /// </summary>
        void adDidLoad(string param) {
            Debug.Log("ad did load: " + param);
            string[] tokens = param.Split('&');
            if(onAdDidLoad != null) onAdDidLoad.Invoke(tokens[0], tokens[1], string.Empty);
        }
        /// <summary>
        /// Mutes the game while the ad is on screen. The volume is restored by adDidDismiss or the
        /// failure handlers.
        /// </summary>
        void adDidShow(string param) {
            Debug.Log("ad did show: " + param);
            // Saving must come before muting. In the other order, gameVolume would hold 0 and the
            // later restore would leave the game silent.
            gameVolume = AudioListener.volume;
            AudioListener.volume = 0;
            string[] tokens = param.Split('&');
            if(onAdDidShow != null) onAdDidShow.Invoke(tokens[0], tokens[1], string.Empty);
        }
        /// <summary>
        /// Restores the saved volume, then reports placement and network, with eventName empty.
        /// </summary>
        void adDidDismiss(string param) {
            Debug.Log("ad did dismiss: " + param);
            AudioListener.volume = gameVolume;
            string[] tokens = param.Split('&');
            if(onAdDidDismiss != null) onAdDidDismiss.Invoke(tokens[0], tokens[1], string.Empty);
        }
        /// <summary>
        /// Needs four '&amp;'-separated fields, for example "p&amp;n&amp;e&amp;x". A '&amp;' inside
        /// the additional data would split it further, and only the part before that '&amp;' would
        /// reach subscribers.
        /// </summary>
        void adWasClicked(string param) {
            Debug.Log("ad was clicked: " + param);
            string[] tokens = param.Split('&');
            if(onAdWasClicked != null) onAdWasClicked.Invoke(tokens[0], tokens[1], tokens[2], tokens[3]);
        }
        #endregion

        /// <summary>
        /// Expects a JSON object with a string "action" and an object "params". A missing or
        /// non-string "action" becomes null through the as cast.
        /// </summary>
        void sendDeepLinkMsg(string param) {
            var hash = MiniJsonExtensions.hashtableFromJson(param);

            var action = hash["action"] as string;

            var queryParams = hash["params"] as Hashtable;

            // If "params" is missing or not a Hashtable, queryParams is null and Cast throws. Any
            // non-string key or value throws InvalidCastException in the string casts.
            var dict = queryParams.Cast<DictionaryEntry>().ToDictionary(kvp => (string)kvp.Key, kvp => (string)kvp.Value);

            if(onSendDeepLinkMsg != null) onSendDeepLinkMsg.Invoke(action, dict);
        }

        /// <summary>
        /// Unlike the ad handlers, it splits only when a subscriber exists. With no subscribers, a
        /// malformed message cannot throw.
        /// </summary>
        void sendReport(string param) {
            Debug.Log("Sending Report");

            if(onSendReport != null) {
                // The count of 3 keeps any further '&' in the last field: "evt&key&a=1&b=2" gives
                // "evt", "key" and "a=1&b=2". Fewer than three fields still throws on tokens[2].
                string[] tokens = param.Split(new char[] {'&'}, 3);
                onSendReport.Invoke(tokens[0], tokens[1], tokens[2]);
            }
        }

        #region - NewsFlash
        /// <summary>
        /// Passes the whole message on as the placement, without splitting.
        /// </summary>
        void newsFlashJsonDataDownloaded(string param) {
            Debug.Log("newsFlashJsonDataDownloaded: " + param);
            if (onNewsFlashJsonDataDownloaded != null) 
                onNewsFlashJsonDataDownloaded.Invoke(param);
        }
        /// <summary>
        /// Expects "placement&amp;errorMsg". It throws on a message without '&amp;', and a '&amp;'
        /// inside the error text cuts it short.
        /// </summary>
        void newsFlashJsonDataFailed(string param) {
            Debug.Log("newsFlashJsonDataFailed: " + param);
            string[] tokens = param.Split('&');
            if (onNewsFlashJsonDataFailed != null) 
                onNewsFlashJsonDataFailed.Invoke(tokens[0], tokens[1]);
        }
        /// <summary>
        /// Like newsFlashJsonDataDownloaded, forwards the raw message unchanged.
        /// </summary>
        void newsFlashImageDataDownloaded(string param) {
            Debug.Log("newsFlashImageDataDownloaded: " + param);
            if (onNewsFlashImageDataDownloaded != null) 
                onNewsFlashImageDataDownloaded.Invoke(param);
        }
        /// <summary>
        /// Same two-field split and the same limits as newsFlashJsonDataFailed.
        /// </summary>
        void newsFlashImageDataFailed(string param) {
            Debug.Log("newsFlashImageDataFailed: " + param);
            string[] tokens = param.Split('&');
            if (onNewsFlashImageDataFailed != null) 
                onNewsFlashImageDataFailed.Invoke(tokens[0], tokens[1]);
        }
        /// <summary>
        /// Forwards the raw message to onNewsFlashImageDataDownloadComplete, treating it as the
        /// placement.
        /// </summary>
        void imageDataDownloadComplete(string param) {
            Debug.Log("imageDataDownloadComplete: " + param);
            if (onNewsFlashImageDataDownloadComplete != null) 
                onNewsFlashImageDataDownloadComplete.Invoke(param);
        }

        #endregion
		#endregion
	}

}
