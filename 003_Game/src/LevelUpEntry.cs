/*
 * Shows one entity in a level-up list, with a localized and truncated name and an icon. Monsters
 * use their egg sprite directly. Other entities load their icon asynchronously, and any earlier
 * pending load is cancelled first so a reused entry does not receive a stale sprite. Presses and
 * drags are forwarded as events that carry the entity and the press state. On destroy, the entry
 * asks ResourceCleanup to run.
 */
using UnityEngine;
using Game;
using UnityCommon.Singleton;


	public class LevelUpEntry : MonoBehaviour
	{
		private const int MAX_STRING_LENGTH = 25;
		public UI2DSprite itemSprite;
		public UILabel itemTypeLabel;
		public UIWidget animationObject;
		public TweenPosition tweenPosition;

		private Game.EntityStatic entityStatic;
		protected AlphaSpriteLoader alphaSpriteLoader = new AlphaSpriteLoader ();

		public class EntityPressedArgs : System.EventArgs
		{
			public Game.EntityStatic entityStatic;
			public bool isDown;
			public LevelUpEntry entry;
		}

		public delegate void EntityPressedDelegate (EntityPressedArgs args);

		public event EntityPressedDelegate EntityPressed;

		public delegate void EntityDraggedDelegate();

		public event EntityDraggedDelegate EntityDragged;

		public EntityStatic EntityStatic {
			get {
				return entityStatic;
			}
		}

		private void setSprite(AlphaSprite s)
		{
			itemSprite.sprite2D = s;

			if (itemSprite.sprite2D.sprite != null)
			{
				// The sprite is capped at 1.5 times its natural size, but only when both
				// dimensions are smaller than the widget. A 40x40 sprite in a 100x100 widget
				// becomes 60x60; the widget is never enlarged.
				int maxWidth = (int)(itemSprite.sprite2D.sprite.rect.width * 1.5f);
				int maxHeight = (int)(itemSprite.sprite2D.sprite.rect.height * 1.5f);
				if (maxWidth < itemSprite.width && maxHeight < itemSprite.height)
				{
					itemSprite.width = maxWidth;
					itemSprite.height = maxHeight;
				}
			}
		}

		public void Init (Game.EntityStatic entityStatic)
		{
			this.entityStatic = entityStatic;

			string objectName = SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString (entityStatic.getName ());

			// A name longer than 25 characters is cut to 22 characters plus "...", which is 25 in
			// total.
			if (objectName.Length > MAX_STRING_LENGTH) {
				objectName = objectName.Substring (0, MAX_STRING_LENGTH - 3) + "...";
			}

			alphaSpriteLoader.cancelLoad ();
			// Forcing monster eggs to use parent egg property
			if (entityStatic.getType () == Game.Shared.EntityType.MONSTER) {
				setSprite((entityStatic as MonsterStatic).Egg);
			} else {
				alphaSpriteLoader.load (this, entityStatic.IconRef, (AlphaSprite x) => {
					setSprite(x);
				});
			}

			itemTypeLabel.text = objectName;
		}

		private void OnPress (bool isDown)
		{
			if (EntityPressed != null) {
				EntityPressedArgs args = new EntityPressedArgs ();
				args.entityStatic = entityStatic;
				args.isDown = isDown;
				args.entry = this;
				EntityPressed (args);
			}
		}

		private void OnDrag (Vector2 delta)
		{
			if (EntityDragged != null) {
				EntityDragged ();
			}
		}

		void OnDestroy() {
			// Runs only when a ResourceCleanup instance already exists.
			if(SingletonBehaviour<ResourceCleanup>.Exists) {
				SingletonBehaviour<ResourceCleanup>.Instance.cleanup();
			}
		}
	}
