using System.Collections;
using UnityEngine;

/// <summary>
/// Helper instance to execute coroutines from SocialNetworking
/// Cannot be a Singleton, as those are MonoBehaviours which require Instantiation, 
/// but instantiating a Singleton will call StartCoroutine's before Awake is called
/// </summary>
public class SocialCoroutineHelper
{
    private static MonoBehaviour mono_ = null;    

    public static void init(MonoBehaviour m)
    {
        mono_ = m;
    }

    public static void doCoroutine(IEnumerator i)
    {         
        // Coroutines passed before init, or while the host is inactive or disabled, are dropped
        // without being queued, so callers never see them run.
        if(mono_ != null && mono_.isActiveAndEnabled)
        {
            mono_.StartCoroutine( i );
        }        
    }
}
