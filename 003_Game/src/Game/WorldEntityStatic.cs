/*
 * Extends WorldEntityStaticBase with tap and place sound clips grouped for the inspector.
 */
using AdvancedInspector;
using Game.Shared;
using javax.json;
using UnityEngine;

namespace Game
{
	[AdvancedInspector(ShowScript = true)]
	[DataBindable]
	public class WorldEntityStatic : WorldEntityStaticBase
	{
		[Inspect]
		[Group("Audio / Visual")]
		public AudioClip SoundOnTap;

		[Inspect]
		[Group("Audio / Visual")]
		public AudioClip SoundOnPlace;

		/// <summary>
		/// Only delegates to the base, so the two audio clips are not read from JSON here.
		/// </summary>
		public override void fromJson(int dataFormat, JsonObject obj)
		{
			base.fromJson(dataFormat, obj);
		}
	}
}
