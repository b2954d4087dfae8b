/*
 * Animates one die tied to one reward. Init maps the reward's database ID to a face and its
 * sprite, and the roller gives the die a movement path before triggering the roll. DieRollComplete
 * marks the die ready and notifies its listener. CollectReward then plays the collect animation,
 * waits for ContinueCollectAnim to set an animator flag, shows the gained amount and raises
 * OnCollectReward.
 */
using System.Collections;
using System.Collections.Generic;
using Game;
using OdinExtensions;
using Sirenix.OdinInspector;
using UnityEngine;

public class ZodiacDie : MonoBehaviour
{
    /// <summary>
    /// Static, so all dice share one throttle for the clear sound.
    /// </summary>
    private static long lastCollectSoundTime;
    
    public delegate void OnDieRollCompleteDelegate(ZodiacDie die);
    public event OnDieRollCompleteDelegate OnDieRollComplete;
    public delegate void OnCollectRewardDelegate(EntityStatic entityStatic);
    public event OnCollectRewardDelegate OnCollectReward;

    /// <summary>
    /// Enum order matters: the values index dieSprites, and the roller collects results in
    /// descending order.
    /// </summary>
    public enum ZodiacDieResult
    {
        MOVE,
        DIAMOND,
        COIN
    }

    [ShowInInspector]
    public Animator animator;
    [ShowInInspector]
    [EnumCollection(typeof(ZodiacDieResult))]
    public List<Sprite> dieSprites;
    [ShowInInspector]
    public UI2DSprite landSprite;
    [ShowInInspector]
    public GameObject collectedObjRoot;
    [ShowInInspector]
    public UILabel amountLabel;
    [ShowInInspector]
    public AudioClip rollSfx;
    [ShowInInspector]
    public AudioClip clearSfx;

    private bool rolling = false;
    private ZodiacDieResult result;
    private InventoryEntity reward;

    public ZodiacDieResult Result { get { return result; } }
    public bool ReadyToCollect { get; private set; }

    public void Init(InventoryEntity reward)
    {
        this.reward = reward;
        result = GetResultType(reward);
        AlphaSprite sprite = landSprite.sprite2D;
        // The face sprite is set on the wrapper, which is then assigned back to landSprite.
        sprite.sprite = dieSprites[(int)result];
        landSprite.sprite2D = sprite;
    }

    public void StartRolling()
    {
        SetRolling(true);
    }

    public void StopRolling()
    {
        SetRolling(false);
    }

    public void SetPath(int pathNum)
    {
        animator.SetInteger("Movement Path", pathNum);
    }

    public bool CanRoll()
    {
        // A path of zero or less means the die does not roll, so the values in rollAnimations must
        // be positive for dice to move.
        return animator.GetInteger("Movement Path") > 0;
    }

    public void Roll()
    {
        // Only logs; the Go trigger is set either way.
        if (!CanRoll())
        {
            Debug.Log("ZodiacDie: Attempting to roll die that shouldn't be rolled.");
        }
        animator.SetTrigger("Go");
    }

    public void DieRollComplete()
    {
        ReadyToCollect = true;
        if (OnDieRollComplete != null)
        {
            OnDieRollComplete(this);
        }
    }

    /// <summary>
    /// Adds to each widget's current depth instead of replacing it, so repeated calls stack their
    /// offsets.
    /// </summary>
    public void SetDepth(int value)
    {
        UIWidget[] widgets = GetComponentsInChildren<UIWidget>(true);
        foreach (UIWidget widget in widgets)
        {
            widget.depth += value;
        }
    }

    public IEnumerator CollectReward()
    {
        // A die that is not ready logs, waits one frame and ends without collecting.
        if (!ReadyToCollect)
        {
            Debug.LogError("ZodiacDie: Attempting to collect a die that is not ready to be collected.");
            yield return null;
        }
        else
        {
            GameObject collectedReward = null;

            // Both triggers are set together; the animator controller decides when each one takes
            // effect.
            animator.SetTrigger("Collect");
            animator.SetTrigger("Close");
            switch (result)
            {
                case ZodiacDieResult.COIN:
                    // Waits until ContinueCollectAnim sets the flag; this method never clears it.
                    while (!animator.GetBool("ContinueCollectAnim"))
                    {
                        yield return null;
                    }
                    InventoryEntity collectedCoins = new InventoryEntity(GameServerState.CoinsID(), reward.getCount());
                    // The loop below waits until Unity reports the object returned by ItemGained
                    // as destroyed, since a destroyed UnityEngine.Object compares equal to null.
                    collectedReward = UIManager.Instance.hud.ItemGained(collectedObjRoot, collectedCoins, false);
                    amountLabel.gameObject.SetActive(true);
                    // "n0" adds group separators and no decimals; for example, 12500 shows as
                    // "+12,500" under a culture that uses commas.
                    amountLabel.text = string.Format("+{0:n0}", collectedCoins.getCount());
                    FontProperties.ApplyProperties(collectedCoins.getStaticData().fontProperties, amountLabel);

                    if (OnCollectReward != null)
                    {
                        OnCollectReward(reward.getStaticData());
                    }

                    while (collectedReward != null)
                    {
                        yield return null;
                    }
                    break;
                case ZodiacDieResult.DIAMOND:
                    while (!animator.GetBool("ContinueCollectAnim"))
                    {
                        yield return null;
                    }
                    InventoryEntity collectedDiamonds = new InventoryEntity(GameServerState.DiamondsID(), reward.getCount());
                    collectedReward = UIManager.Instance.hud.ItemGained(collectedObjRoot, collectedDiamonds, false);
                    amountLabel.gameObject.SetActive(true);
                    amountLabel.text = string.Format("+{0:n0}", collectedDiamonds.getCount());
                    FontProperties.ApplyProperties(collectedDiamonds.getStaticData().fontProperties, amountLabel);

                    if (OnCollectReward != null)
                    {
                        OnCollectReward(reward.getStaticData());
                    }

                    while (collectedReward != null)
                    {
                        yield return null;
                    }
                    break;
                // A move adds no HUD item; it shows the amount, notifies the listener and holds
                // for one second.
                case ZodiacDieResult.MOVE:
                    while (!animator.GetBool("ContinueCollectAnim"))
                    {
                        yield return null;
                    }
                    amountLabel.gameObject.SetActive(true);
                    amountLabel.text = string.Format("+{0:n0}", reward.getCount());

                    if (OnCollectReward != null)
                    {
                        OnCollectReward(reward.getStaticData());
                    }

                    yield return new WaitForSeconds(1.0f);
                    break;
            }
            // Every successful collection ends with a 0.2 second pause.
            yield return new WaitForSeconds(0.2f);
        }
    }

    public void ContinueCollectAnim()
    {
        animator.SetBool("ContinueCollectAnim", true);
    }

    public void PlayClearSound()
    {
        // Plays at most once per 200 ms across all dice. Calls at 1000 ms and 1150 ms play only
        // the first.
        if (SystemTime.GetTimeInMs() - lastCollectSoundTime > 200)
        {
            lastCollectSoundTime = SystemTime.GetTimeInMs();
            AudioManager.PlaySound(clearSfx, AudioManager.SoundContext.ANY);
        }
    }

    public static ZodiacDieResult GetResultType(InventoryEntity item)
    {
        int databaseID = item.getDatabaseID();
        // Any ID matching none of the three checks falls back to COIN.
        ZodiacDieResult resultType = ZodiacDieResult.COIN;
        if (databaseID == GameServerState.CoinsID())
        {
           resultType = ZodiacDieResult.COIN;
        }
        else if (databaseID == GameServerState.DiamondsID())
        {
            resultType = ZodiacDieResult.DIAMOND;
        }
        else if (databaseID == GameServerState.SpinnerStepID())
        {
            resultType = ZodiacDieResult.MOVE;
        }
        return resultType;
    }

    void Awake()
    {
        ReadyToCollect = false;
    }

    private void SetRolling(bool isRolling)
    {
        rolling = isRolling;
        animator.SetBool("Die Is Rolling", isRolling);
    }
}
