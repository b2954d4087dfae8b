/*
 * Temporary grid entity that takes the place of another entity until every registered dismiss
 * condition returns true. Init copies the replaced entity's parent, sorting order and a reset
 * local position and scale, then places this one on the grid. Dismiss raises
 * OnPlaceholderDestroyed, destroys the game object and tells the replaced entity. OnDestroy raises
 * the same event again.
 */
using System.Collections.Generic;
using Game;
using Game.Shared;
using UnityCommon.Anim2D;
using UnityCommon.Singleton;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIPlaceholder : UIGameEntity
{
    private UIGameEntity replacingEntity;
    private List<DismissConditionDelegate> dismissConditions;

    public UIGameEntity ReplacingEntity
    {
        get { return this.replacingEntity; }
    }

    public delegate bool DismissConditionDelegate(UIPlaceholder placeholder);

    #region Events
    public delegate void OnPlaceholderDestroyedDelegate(UIPlaceholder placeholder);

    public event OnPlaceholderDestroyedDelegate OnPlaceholderDestroyed;
    #endregion

    #region MonoBehaviour

    protected override void Start()
    {
        SingletonBehaviour<UIEntityManager>.Instance.Add(this);
        this.selectable = true;

        Show();
    }

    /// <summary>
    /// The condition list is created in Awake so AddDismissCondition works as soon as the component
    /// exists, before Start.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        dismissConditions = new List<DismissConditionDelegate>();
    }

    #endregion
    #region UIGameEntity Methods

    public void Init(UIGameEntity replacing)
    {
        this.replacingEntity = replacing;
        this.transform.parent = replacing.transform.parent;
        this.transform.localPosition = Vector3.zero;
        this.transform.localScale = Vector3.one;
        this.GetComponent<AnimRenderer2D>().SortingLayerOrder = replacing.GetAnimRenderer().SortingLayerOrder;

        this.InitOnGrid();
    }

    #endregion
    #region  UIPlaceholder Methods

    public void AddDismissCondition(DismissConditionDelegate condition)
    {
        this.dismissConditions.Add(condition);
    }

    /// <summary>
    /// Stops at the first condition returning false; with no conditions registered, the placeholder
    /// is dismissed immediately.
    /// </summary>
    public void CheckDismissal()
    {
        foreach (DismissConditionDelegate condition in dismissConditions)
        {
            if (!condition.Invoke(this))
            {
                return;
            }
        }

        Dismiss();
    }

    #endregion
    #region UIGameEntity Methods
    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (OnPlaceholderDestroyed != null)
        {
            OnPlaceholderDestroyed(this);
        }
    }
    #endregion
    #region Behaviour
    /// <summary>
    /// Unity defers object destruction to the end of the frame, so the replaced entity is still
    /// notified after Destroy is called.
    /// </summary>
    public virtual void Dismiss()
    {
        if (OnPlaceholderDestroyed != null)
        {
            OnPlaceholderDestroyed(this);
        }

        Destroy(this.gameObject);

        if (replacingEntity != null)
        {
            replacingEntity.OnPlaceholderDestroyed();
        }
    }
    #endregion
}
