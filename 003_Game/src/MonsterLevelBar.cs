using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Game;

/// <summary>
/// Monster XP bar; tweens toward a new XP fraction, rolls over to the next level through 100%, and
/// shows a leading fill for quest XP reward.
/// </summary>
public class MonsterLevelBar : MonoBehaviour
{
	public GameObject levelUpParticlePrefab;
	public UIProgressBar progressBar;
	public UITexture leadingFill;
	public UILabel levelLabel;
	
	private UIMonster target;
	
	private struct MonsterBarTweenValues
	{
		/// <summary>
		/// The tween time ( millis )
		/// </summary>
		public const long TWEEN_TIME = 500;
		
		/// <summary>
		/// Whether the bar is currently tweening to a new value or not
		/// </summary>
		public bool tweening;
		
		/// <summary>
		/// The monsters' XP before the tween
		/// </summary>
		public float from;
		
		/// <summary>
		/// The monsters' XP after the tween
		/// </summary>
		public float to;
		
		/// <summary>
		/// The target level we are tweening to
		/// </summary>
		public int targetLevel;
		
		/// <summary>
		/// The time at which the tween started, in real time ( unity time )
		/// </summary>
		public Game.Shared.ServerTime startTime;
	}

	private MonsterBarTweenValues tweenValues;
	
	public delegate void TweenStartedDelegate();
	public event TweenStartedDelegate TweenStarted;
	
	public delegate void TweenCompleteDelegate();
	public event TweenCompleteDelegate TweenComplete;

	private Coroutine fadeCoroutine;

	private void Update()
	{
		// Level tween.
		if(tweenValues.tweening)
		{
			// Choose between overlapping levels or continual levels
			if(levelLabel.text != UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("LABEL_MAX_LEVEL") && long.Parse(levelLabel.text) == tweenValues.targetLevel)
			{
				// Lerp clamps t, so after 500 ms the value equals `to` exactly and the equality
				// test below ends the tween.
				progressBar.value = Mathf.Lerp(tweenValues.from, tweenValues.to, (float)((GameServerState.Instance.getTime().getLong() - tweenValues.startTime.getLong())) / (float)MonsterBarTweenValues.TWEEN_TIME);
				
				// We are done!
				if(progressBar.value == tweenValues.to)
				{
					tweenValues.tweening = false;
					// Parsed before the max-level text is written, so the label is still numeric
					// here.
					if(long.Parse(levelLabel.text) < GameServerState.Instance.maxMonsterLevel())
					{
						// Since we only tween the highlighted fill up to 100%, the callbacks need to be called now since the levelup bar has to reset.
						UpdateLeadingProgress();
					}
					else
					{
						// Max Level shouldn't have any expected leadingprogress.
						levelLabel.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("LABEL_MAX_LEVEL");
						UpdateProgress();
					}
					if(TweenComplete != null)
					{
						TweenComplete();
					}
				}
			}
			else
			{
				// Tween up to 100% then tween over to the new level.
				progressBar.value = Mathf.Lerp(tweenValues.from, 1.0f, (float)((GameServerState.Instance.getTime().getLong() - tweenValues.startTime.getLong())) / (float)MonsterBarTweenValues.TWEEN_TIME);
				// Each level gained restarts the 500 ms timer from 0, so gaining two levels takes
				// the rollover twice.
				if(progressBar.value == 1.0f)
				{
					// If you're at level cap, set to tweening false and do fire the callbacks.
					if(levelLabel.text == UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("LABEL_MAX_LEVEL"))
					{
						tweenValues.tweening = false;
						if(TweenComplete != null)
						{
							TweenComplete();
						}
					}
					else
					{
						// Advancing the label one level per pass is what eventually satisfies the
						// targetLevel check above.
						levelLabel.text = (long.Parse(levelLabel.text) + 1).ToString();
						tweenValues.from = 0.0f;
						tweenValues.startTime = GameServerState.Instance.getTime();
						// Only start the particle system IF the prefab is there!
						if(levelUpParticlePrefab != null)
						{
							// Add the Particle System.
							GameObject levelUpSystem = (GameObject)GameObject.Instantiate(levelUpParticlePrefab);
							
							levelUpSystem.transform.parent = target.GridObj.transform;
							levelUpSystem.transform.localPosition = target.CameraCenterOffset;
							levelUpSystem.transform.localScale = Vector3.one;
							
							//set various properties on the particle renderer, based off the layer and sorting order of the monster
							foreach(ParticleSystemRenderer renderer in levelUpSystem.GetComponentsInChildren<ParticleSystemRenderer>(true))
							{
								renderer.receiveShadows = false;
								renderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
								renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
								renderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
								renderer.sortingLayerName = target.GetAnimRenderer().SortingLayerName;
								// One below the monster's sorting order, so the particles draw
								// behind the monster.
								renderer.sortingOrder = target.GetAnimRenderer().SortingLayerOrder - 1;
							}
						}
						// Continue to update the leadingprogress.
						if(long.Parse(levelLabel.text) < GameServerState.Instance.maxMonsterLevel())
						{
							UpdateLeadingProgress();
						}
						else
						{
							// Max Level shouldn't have any expected leadingprogress.
							levelLabel.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("LABEL_MAX_LEVEL");
							// Once the label shows max level, UpdateProgress compares against 1.0
							// and may start another tween up to full.
							UpdateProgress();
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Sets the bar to the current XP fraction and level with no tween; the widget starts fully
	/// transparent.
	/// </summary>
	public void Init(UIMonster monster)
	{		
		target = monster;

        Monster targetMonster = target.InstanceItem as Game.Monster;
		
		// Setup the Regular Bar
		progressBar.value = (float)targetMonster.getXP() / (float)targetMonster.nextLevel();
		levelLabel.text = targetMonster.getLevel().ToString();
		GetComponent<UIFollowAnimNode>().Init(monster, "controlpoint_statusbar");

		//need to set alpha using the widget, to deal with any inactive children
		UIWidget levelBarWidget = GetComponent<UIWidget>();
		if(levelBarWidget)
			levelBarWidget.alpha = 0;

		if(!targetMonster.isMaxLevel())
			UpdateLeadingProgress();
		else
		{
			levelLabel.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("LABEL_MAX_LEVEL");
			UpdateProgress();
		}
	}

	/// <summary>
	/// Leading fill shows XP after the first XP reward of the monster's active quest; e.g. 30 + 60
	/// of 120 fills to 0.75. Left unchanged if the quest has no XP reward.
	/// </summary>
	public void UpdateLeadingProgress()
	{
        QuestStatic activeQuest = GameServerState.Instance.getUIOrder(target.InstanceItem as Monster).getStaticQuest();
		
		// Highlight the XP Reward for feeding the Monster
		List<InventoryEntity> questRewards = activeQuest.rewards;
        Monster monster = target.InstanceItem as Monster;
		
		for(int index = 0; index < questRewards.Count; ++index)
		{
			InventoryEntity item = questRewards[index];
			
			// We only care for XP (Players and Monsters both share this).
			if(Game.Shared.GameServerStateBase.isXP(item))
			{
				long rewardXp = item.getCount();
				long monsterXp = monster.getXP();
				long monsterNeededXp = monster.nextLevel();
				
				// How much you are about to gain using your current XP
				leadingFill.fillAmount = (float)(monsterXp + rewardXp) / (float)monsterNeededXp;
				
				//we dont need to highlight other XP rewards
				return;
			}
		}
	}
	
	/// <summary>
	/// Starts a tween when the level shown or bar value differs from the monster's current state;
	/// max level targets a full bar.
	/// </summary>
	public void UpdateProgress()
	{
        Monster monster = target.InstanceItem as Monster;
		
		// Verify it has leveled Up
		float monsterXPPercent = (float)monster.getXP() / (float)monster.nextLevel();
		if(monster.isMaxLevel())
			monsterXPPercent = 1.0f;
		// && binds tighter than ||, so a changed XP fraction alone starts a tween even at max
		// level.
		if(!monster.isMaxLevel() && long.Parse(levelLabel.text) != monster.getLevel() || monsterXPPercent != progressBar.value)
		{
			tweenValues.tweening = true;
			tweenValues.startTime = GameServerState.Instance.getTime();

			tweenValues.from = progressBar.value;
			tweenValues.targetLevel = monster.getLevel();
			tweenValues.to = monsterXPPercent;

			if(TweenStarted != null)
			{
				TweenStarted();
			}
		}
	}

	private void fadeOut()
	{
		if(fadeCoroutine != null)
		{
			StopCoroutine(fadeCoroutine);
		}

		fadeCoroutine = StartCoroutine(fade(false));
	}

	private void fadeIn()
	{
		if (fadeCoroutine != null)
		{
			StopCoroutine(fadeCoroutine);
		}
		fadeCoroutine = StartCoroutine(fade(true));
	}

	/// <summary>
	/// SmoothStep alpha over 0.3 s; fading out always ends by destroying the bar.
	/// </summary>
	private IEnumerator fade(bool vis)
	{
		UIWidget widget = GetComponent<UIWidget>();
		
		if(widget)
		{
			float startAlpha = widget.alpha;
			float smooth = .3f;
			float t = 0f;

			// Lerp the Color of the texture between itself and transparency.
			while( t < smooth )
			{
				t += Time.deltaTime;
				
				widget.alpha = Mathf.SmoothStep( startAlpha, vis ? 1f : 0f, t/smooth); 
				yield return null;
			}
			
			gameObject.SetActive(vis);
		}

		if(!vis)
		{
			NGUITools.Destroy(gameObject);
		}
		
		yield return null;
	}
}
