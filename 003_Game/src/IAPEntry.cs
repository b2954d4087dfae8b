/*
 * Abstract base for store rows: it holds the labels, sprites and sale widget that subclasses fill
 * in, and requires each row to define what a click does.
 */
using UnityEngine;

public abstract class IAPEntry : MonoBehaviour
{
    public UILabel itemName;
    public UILabel currencyAmount;
    public UILabel currencyAmountOriginal;
    public UILabel costLabel;
    public UILabel saleText;
    public UILabel saleTime;
    public UI2DSprite currencyPackSprite;
    public UI2DSprite currencySprite;
    public UI2DSprite currencySpriteOriginal;
    public UIWidget saleWidget;

    /// <summary>
    /// Loads a texture from the Resources folder's IAP subfolder; the result is null if no such
    /// asset exists.
    /// </summary>
    protected Texture2D getIAPImage(string filename)
    {
        return Resources.Load<Texture2D>("IAP/" + filename);
    }

    public abstract void clicked();
}
