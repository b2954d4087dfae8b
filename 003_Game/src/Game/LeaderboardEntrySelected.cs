/*
 * Pops up a detail view that copies the portrait, name and score from a chosen LeaderboardEntry,
 * plays a scale-in tween and keeps following that entry's position every frame. Visiting closes
 * the popup and forwards the call to the entry. Any press on the popup destroys it. Show must run
 * before the first Update, because Update reads entry.
 */
using UnityEngine;
using Game;
using UnityCommon.Singleton;

namespace Game
{
	public class LeaderboardEntrySelected : MonoBehaviour
	{
		public GameObject root;
		public PlayerPortrait portrait;
		public UILabel nameLabel;
		public UILabel scoreLabel;

		private LeaderboardEntry entry;

		public void Show (LeaderboardEntry entry) {
			this.entry = entry;

            // Reuses the row's already-loaded portrait texture when there is one, and otherwise
            // loads it from the DisplayImage string.
            if (entry.playerPortrait.portraitTex != null)
            {
                portrait.SetImage(entry.playerPortrait.portraitTex);
            }
            else
            {
                portrait.SetImage(entry.DisplayImage);
            }

			nameLabel.text = entry.nameLabel.text;
			scoreLabel.text = entry.leaderboardPoints.text;
			PlayTween ();
			// Called directly so the popup is placed on the row at once instead of on the next
			// frame.
			Update ();
		}

		private void PlayTween(bool forward = true)
		{
			TweenScale ts = root.GetComponent<TweenScale>();
			ts.ResetToBeginning();
			ts.PlayForward();
		}

		void Update()
		{
			// Moves root's parent, not root itself, so the scale tween on root stays independent
			// of the positioning.
			root.transform.parent.position = entry.gameObject.transform.position;
		} 

		public void VisitIsland() {
			PlayTween (false);
			Hide ();
			// Destroy is deferred by Unity, so the entry is still notified within this same call.
			entry.VisitIsland();
		}

		private void OnPress(bool isDown)
		{
			// if its anywhere besides on the button, close it. 
			if (isDown) {
				Hide ();
			}
		}

		public void Hide() {
			GameObject.Destroy (this.gameObject);
		}
	}
}
