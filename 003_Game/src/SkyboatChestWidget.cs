/*
 * Wraps the skyboat chest's Animator. AnimateOrderComplete and DropCrate set the SubOrderComplete
 * and Enter triggers, and TriggerNewCrateReady passes a signal on to NewCrateReady subscribers.
 */
using UnityEngine;

public class SkyboatChestWidget : MonoBehaviour
{
	public delegate void NewCrateReadyDelegate();
	public event NewCrateReadyDelegate NewCrateReady;

	public Transform animationRoot;
	public Animator animator;
	public UI2DSprite frame;

	public GameObject Chest
	{
		get { return animationRoot.gameObject; }
	}

	public void AnimateOrderComplete()
	{
		animator.SetTrigger( "SubOrderComplete" );
	}

	public void DropCrate()
	{
		animator.SetTrigger( "Enter" );
	}

	public void TriggerNewCrateReady()
	{
		if ( NewCrateReady != null )
		{
			NewCrateReady();
		}
	}

}
