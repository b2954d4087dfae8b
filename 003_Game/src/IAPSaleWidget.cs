/*
 * Inspector holder for a sale widget's old amount, time-remaining label and old currency sprite.
 */
using UnityEngine;

public class IAPSaleWidget : MonoBehaviour
{
    public UILabel oldCurrencyAmount;
    public UILabel timeRemaining;

    public UI2DSprite oldCurrencySprite;
}
