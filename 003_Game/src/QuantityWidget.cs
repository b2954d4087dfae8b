/// <summary>
/// Hides itself for a quantity of exactly 1 and otherwise shows the count after an x, so 3 reads x3
/// and 0 reads x0.
/// </summary>
public class QuantityWidget : UnityEngine.MonoBehaviour
{
    public UILabel quantityLabel;

    public void SetQuantity(int quantity)
    {
        if (quantity == 1)
        {
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(true);
            quantityLabel.text = "x" + quantity;
        }
    }
}
