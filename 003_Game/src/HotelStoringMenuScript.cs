/*
 * Drives the hotel check-in menu for a UIHotel target, comparing the monsters selected for storing
 * with the hotel's capacity. Each selection update refreshes the capacity widget and animates an
 * overflow warning. Start sets the warning without animation, and OnDestroy removes the
 * subscription made in Init. Pressing back on Android pops the menu, reselects the hotel and
 * cancels storing.
 */
using Game;
using Game.Shared;
using DG.Tweening;
using UnityCommon.Singleton;
using UnityEngine;

public class HotelStoringMenuScript : MenuScript
{
    public HotelCapacityWidget capacityWidget;
    public UILabel label;
    public UI2DSprite warningIcon;
    UIHotel hotel;

    public override void Init()
    {
        base.Init();

        if (target is UIHotel)
        {
            hotel = target as UIHotel;
            hotel.OnEntitySelectionUpdated += hotel_OnEntitySelectionUpdated;
        }
    }

    void hotel_OnEntitySelectionUpdated()
    {
        capacityWidget.SetNewStoringQuantity(hotel.SelectedEntities);
        // Overflow means TotalStoring strictly above MaxCapacity; equal counts still show the
        // check-in label.
        SetOverflowWarningVisible(capacityWidget.TotalStoring > capacityWidget.MaxCapacity, false);
    }

    protected override void Start()
    {
        base.Start();
        capacityWidget.UpdateCapacity();
        SetOverflowWarningVisible(capacityWidget.TotalStoring > capacityWidget.MaxCapacity, true);
    }

    void OnDestroy()
    {
        if (hotel != null)
        {
            hotel.OnEntitySelectionUpdated -= hotel_OnEntitySelectionUpdated;
        }
    }

    /// <summary>
    /// With immediate set, the icon's alpha changes at once. Otherwise alpha and scale tween over
    /// 0.35 seconds, scaling to zero when hidden. The label switches between the overflow and
    /// check-in texts in both cases.
    /// </summary>
    void SetOverflowWarningVisible(bool visible, bool immediate)
    {
        if (immediate)
        {
            warningIcon.alpha = visible ? 1.0f : 0.0f;
        }
        else
        {
            DOTween.ToAlpha(() => warningIcon.color, x => warningIcon.color = x, visible ? 1.0f : 0.0f, 0.35f).SetEase(Ease.OutBack);
            warningIcon.transform.DOScale(visible ? Vector3.one : Vector3.zero, 0.35f);
        }

        label.text = visible ? SOLVEDEXLocalization.Instance.getString("NOTIFICATION_HOTEL_OVERFLOW") : SOLVEDEXLocalization.Instance.getString("LABEL_HOTEL_CHECK_IN");
    }

    public override void AndroidBackPressed()
    {
        UIManager.Instance.PopSpecificMenu(gameObject);
        hotel.Select();
        hotel.CancelStoring();
    }
}
