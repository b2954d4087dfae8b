/*
 * Rolls up to three animated dice for a list of rewards and then plays their collection in order.
 * RollDice clears the previous roll and creates one die per reward. Each die gets a random free
 * endpoint and a random unused roll animation. Rewards are merged by static data into a lookup,
 * die depths are ordered by height, and the dice roll. When every die reports its roll complete,
 * CollectRewards shows a "double" banner if all dice share one result, then collects the dice
 * group by group, raising OnMoveCollected for a move reward and OnDiceAnimationFinished at the
 * end.
 */
using System.Collections;
using System.Collections.Generic;
using Game;
using Sirenix.OdinInspector;
using UnityEngine;

public class ZodiacDiceRoller : MonoBehaviour
{
    public delegate void OnMoveCollectedDelegate(int numSpaces);
    public event OnMoveCollectedDelegate OnMoveCollected;

    public delegate void OnDiceRolledDelegate();
    public event OnDiceRolledDelegate OnDiceRolled;

    public delegate void OnDiceAnimationFinishedDelegate();
    public event OnDiceAnimationFinishedDelegate OnDiceAnimationFinished;

    // Setup
    [ShowInInspector]
    public GameObject zodiacDiePrefab;
    [ShowInInspector]
    public GameObject doubleRewardsPrefab;
    [ShowInInspector]
    public AudioClip doubleRewardsSound;
    [ShowInInspector]
    public Transform dieEndpointRoot;
    [ShowInInspector]
    public Transform doubleRewardsRoot;
    [ShowInInspector]
    public List<int> rollAnimations;

    /// <summary>
    /// Banner created by CollectRewards; Reset destroys it and clears the reference.
    /// </summary>
    private GameObject doubleTextObj;

    // Runtime data
    private List<ZodiacDie> zodiacDice;
    /// <summary>
    /// Endpoints still free in the current roll. RetrieveRandomEndpoint removes each one it hands
    /// out, so no two dice of one roll share a spot.
    /// </summary>
    private List<Transform> dieEndpoints;
    /// <summary>
    /// Animation numbers not yet given to a die this roll. Reset refills this list from
    /// rollAnimations.
    /// </summary>
    private List<int> availableRollAnimations;
    /// <summary>
    /// Keyed by reward static data; each value holds the summed count of every reward of that kind
    /// in the roll.
    /// </summary>
    private Dictionary<EntityStatic, InventoryEntity> rewardLookup;

    public GameObject CreateDoubleText()
    {
        GameObject prefabInstance = Instantiate(doubleRewardsPrefab);
        prefabInstance.transform.SetParent(transform);
        // Converts the root's world position into this transform's local space, so the banner
        // lands on the root whatever the parent offsets are.
        prefabInstance.transform.localPosition = transform.InverseTransformPoint(doubleRewardsRoot.position);
        prefabInstance.transform.localScale = doubleRewardsRoot.localScale;

        // Raises every widget in the banner, including inactive ones, to draw above the roller.
        // For example, with the roller at depth 10, a banner widget at depth 2 ends at 17.
        int depthModifier = GetComponent<UIWidget>().depth + 5;
        UIWidget[] widgets = prefabInstance.GetComponentsInChildren<UIWidget>(true);
        foreach (UIWidget widget in widgets)
        {
            widget.depth += depthModifier;
        }

        return prefabInstance;
    }

    public ZodiacDie CreateDie(InventoryEntity reward)
    {
        GameObject prefabInstance = Instantiate(zodiacDiePrefab);
        prefabInstance.transform.SetParent(transform);

        // Takes the endpoint out of the free pool so the next die gets a different position.
        Transform endpoint = RetrieveRandomEndpoint();
        prefabInstance.transform.localPosition = transform.InverseTransformPoint(endpoint.position);
        prefabInstance.transform.localScale = endpoint.localScale;

        ZodiacDie zodiacDie = prefabInstance.GetComponent<ZodiacDie>();
        zodiacDie.Init(reward);
        zodiacDie.OnDieRollComplete += zodiacDie_OnDieRollComplete;
        zodiacDie.OnCollectReward += zodiacDie_OnCollectReward;

        // Assign relevant rollAnimation to this die, remove it from availableRollAnimations
        int rollAnimationIdx = availableRollAnimations[UnityEngine.Random.Range(0, availableRollAnimations.Count)];
        zodiacDie.SetPath(rollAnimationIdx);
        availableRollAnimations.Remove(rollAnimationIdx);

        zodiacDice.Add(zodiacDie);

        return zodiacDie;
    }

    /// <summary>
    /// Unsubscribes before destroying so the destroyed die's events no longer reach this roller.
    /// The die stays in zodiacDice; Reset clears that list afterward.
    /// </summary>
    public void DestroyDie(ZodiacDie die)
    {
        die.OnDieRollComplete -= zodiacDie_OnDieRollComplete;
        die.OnCollectReward -= zodiacDie_OnCollectReward;
        Destroy(die.gameObject);
    }

    public void RollDice(IList<InventoryEntity> collectingRewards)
    {
        if (OnDiceRolled != null)
        {
            OnDiceRolled();
        }

        // Runs after the OnDiceRolled handlers. It stops any running collection and removes the
        // old dice, lookup entries and banner.
        Reset();

        // At most three dice are made. For example, five rewards give three dice, but all five
        // still go into the lookup below.
        int numToCreate = Mathf.Min(collectingRewards.Count, 3);
        for (int i = 0; i < numToCreate; ++i)
        {
            InventoryEntity reward = collectingRewards[i];
            CreateDie(reward);
        }

        // Rewards with the same static data merge into one entry. Entries of 50 and 30 become one
        // entry with count 80, built as a new InventoryEntity with the first entry's database ID.
        foreach (InventoryEntity reward in collectingRewards)
        {
            if (!rewardLookup.ContainsKey(reward.getStaticData()))
            {
                rewardLookup.Add(reward.getStaticData(), reward);
            }
            else
            {
                InventoryEntity currentReward = rewardLookup[reward.getStaticData()];
                rewardLookup[reward.getStaticData()] = new InventoryEntity(currentReward.getDatabaseID(), currentReward.getCount() + reward.getCount());
            }
        }

        // Sorting uses the positions set in CreateDie, so it must follow die creation.
        UpdateDiceSortOrder();

        AudioClip playSound = null;
        // Only dice with a path above zero roll. The sound of the last rolling die plays once
        // after the loop, not once per die.
        foreach (ZodiacDie die in zodiacDice)
        {
            if (die.CanRoll())
            {
                die.Roll();
                playSound = die.rollSfx;
            }
        }

        if (playSound != null)
        {
            AudioManager.PlaySound(playSound, AudioManager.SoundContext.ANY);
        }
    }

    public void Reset()
    {
        // Also stops the per-die collection coroutines, since CollectRewards starts them on this
        // component.
        StopAllCoroutines();

        rewardLookup.Clear();

        for (int i = 0; i < zodiacDice.Count; ++i)
        {
            DestroyDie(zodiacDice[i]);
        }
        zodiacDice.Clear();

        if (doubleTextObj != null)
        {
            Destroy(doubleTextObj);
            doubleTextObj = null;
        }

        // Copies the list so drawing animations never shrinks the inspector-set rollAnimations.
        availableRollAnimations = new List<int>(rollAnimations);
        dieEndpoints = GatherEndpoints();
    }

    void Awake()
    {
        zodiacDice = new List<ZodiacDie>();
        rewardLookup = new Dictionary<EntityStatic, InventoryEntity>();
        // The collections must exist before Reset runs, because Reset clears them.
        Reset();
    }
    void Start()
    {
        // Seeds Unity's shared random generator from the play time truncated to whole seconds,
        // which affects every user of UnityEngine.Random.
        UnityEngine.Random.InitState((int)Time.time);
    }

    void UpdateDiceSortOrder()
    {
        // Dice sorted by ascending local y get decreasing depth offsets. With a base of 20, the
        // lowest die adds 20, the next 15 and the next 10, so lower dice draw on top.
        int baseDepth = GetComponent<UIWidget>().depth;
        List<ZodiacDie> sortedDice = new List<ZodiacDie>(zodiacDice);
        sortedDice.Sort(SortByPosition);
        for (int i = 0; i < sortedDice.Count; i++)
        {
            sortedDice[i].SetDepth(baseDepth - i * 5);
        }
    }

    int SortByPosition(ZodiacDie die1, ZodiacDie die2)
    {
        return die1.transform.localPosition.y.CompareTo(die2.transform.localPosition.y);
    }

    //
    // Endpoint related methods
    //
    List<Transform> GatherEndpoints()
    {
        List<Transform> endpoints = new List<Transform>();
        for (int i = 0; i < dieEndpointRoot.childCount; ++i)
        {
            endpoints.Add(dieEndpointRoot.GetChild(i));
        }
        return endpoints;
    }

    Transform RetrieveRandomEndpoint()
    {
        // With the pool empty this logs an error and returns null.
        if (dieEndpoints.Count == 0)
        {
            Debug.LogError("ZodiacDiceRoller: No endpoints found.");
            return null;
        }
        int idx = UnityEngine.Random.Range(0, dieEndpoints.Count);
        Transform endpoint = dieEndpoints[idx];
        dieEndpoints.RemoveAt(idx);
        return endpoint;
    }

    //
    // Events
    //
    void zodiacDie_OnDieRollComplete(ZodiacDie die)
    {
        // Scans every die, not just the one reporting, so collection starts when the last die
        // becomes ready.
        bool allDiceComplete = true;
        for (int i = 0; i < zodiacDice.Count; ++i)
        {
            if (!zodiacDice[i].ReadyToCollect)
            {
                allDiceComplete = false;
            }
        }

        if (allDiceComplete)
        {
            Debug.Log("Zodiac Dice: Time to collect!");
            StartCoroutine(CollectRewards());
        }
    }

    void zodiacDie_OnCollectReward(EntityStatic entityStatic)
    {
        // Only the first collection for each static data acts. It removes the key, so later dice
        // of the same kind do nothing here and the merged count is reported once, cast to int for
        // OnMoveCollected.
        if (rewardLookup.ContainsKey(entityStatic))
        {
            if (entityStatic.getDatabaseID() == GameServerState.SpinnerStepID())
            {
                if (OnMoveCollected != null)
                {
                    OnMoveCollected((int)rewardLookup[entityStatic].getCount());
                }
            }

            rewardLookup.Remove(entityStatic);
        }
    }

    //
    // Coroutines
    //
    IEnumerator CollectRewards()
    {
        // Groups the dice by face so dice showing the same result are collected together.
        Dictionary<ZodiacDie.ZodiacDieResult, List<ZodiacDie>> diceRewardDistribution = new Dictionary<ZodiacDie.ZodiacDieResult, List<ZodiacDie>>();
        foreach (ZodiacDie die in zodiacDice)
        {
            if (!diceRewardDistribution.ContainsKey(die.Result))
            {
                diceRewardDistribution[die.Result] = new List<ZodiacDie>();
            }
            diceRewardDistribution[die.Result].Add(die);
        }
        List<ZodiacDie.ZodiacDieResult> keys = new List<ZodiacDie.ZodiacDieResult>(diceRewardDistribution.Keys);
        // Sorting and then reversing gives descending enum order: COIN, then DIAMOND, then MOVE
        // last.
        keys.Sort();
        keys.Reverse();

        // A single key means every die shows the same result, which includes the case of a single
        // die.
        if (diceRewardDistribution.Keys.Count == 1)
        {
            yield return new WaitForSeconds(0.2f);
            AudioManager.PlaySound(doubleRewardsSound, AudioManager.SoundContext.ANY);
            doubleTextObj = CreateDoubleText();

            Animator doubleTextAnim = doubleTextObj.GetComponent<Animator>();
            // Waits until the first layer's current state has played through once (normalized time
            // reaches 1).
            while (doubleTextAnim.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f)
            {
                yield return null;
            }
            // Destroys only the Animator component; the banner object stays visible until Reset.
            Destroy(doubleTextAnim);
            yield return new WaitForSeconds(0.2f);
        }

        foreach (var result in keys)
        {
            var rewardsToCollect = diceRewardDistribution[result];
            // Within a group, every die except the last starts in parallel. The coroutine waits
            // only on the last one, so the groups play one after another.
            for (int i = 0; i < rewardsToCollect.Count; ++i)
            {
                if (i == rewardsToCollect.Count - 1)
                {
                    yield return StartCoroutine(rewardsToCollect[i].CollectReward());
                }
                else
                {
                    StartCoroutine(rewardsToCollect[i].CollectReward());
                }
            }
        }

        // Fires after the final group's last die has finished collecting.
        if (OnDiceAnimationFinished != null)
        {
            OnDiceAnimationFinished();
        }
    }
}
