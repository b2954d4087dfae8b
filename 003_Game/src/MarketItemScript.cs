using UnityEngine;
using Game;

/// <summary>
/// Market listing cell; a click toggles selection, which darkens every sprite and label and pops
/// the visit button in or out.
/// </summary>
public class MarketItemScript:MonoBehaviour
{
	public GameObject visitButton;

	public UISprite frame;
	public UISprite backing;
	public UISprite itemFrame;
	public UISprite itemBacking;
	public UISprite itemLabelBacking;
	public UI2DSprite itemSprite;
	public UI2DSprite sellerSprite;
	public UI2DSprite currencySprite;
	public UILabel countLabel;
	public UILabel itemLabel;
	public UILabel costLabel;
	public UILabel sellerNameLabel;
	
	public delegate void ElementSelectedDelegate(MarketItemScript element);
	public event ElementSelectedDelegate ElementSelected;
	
	public delegate void ElementDeselectedDelegate();
	public event ElementDeselectedDelegate ElementDeselected;
	
	private bool selected = false;
	private bool pressTinted = false;
	/// <summary>
	/// Added to or subtracted from RGB only (alpha delta is 0), so press and selection tints stack
	/// and must be undone in equal pairs.
	/// </summary>
	private const float SELECTION_COLOR_DELTA = 0.5f;
	
	private void Start()
	{
		
	}
	
	/// <summary>
	/// Skipped while selected, so press-down and release on a selected item cancel out by not
	/// tinting at all.
	/// </summary>
	private void OnPress(bool isDown)
	{
		//only do it for non-selected items, selected item colors are handled through outside classes
		//this will be for mouse down and mouse up events
		if(isDown ? !selected : pressTinted)
		{
			pressTinted = isDown;
			Color colorDelta = new Color(SELECTION_COLOR_DELTA, SELECTION_COLOR_DELTA, SELECTION_COLOR_DELTA, 0);
			
			//a press down darkens the item, releasing it restores the color
			if(isDown == true)
			{
				// Press-down subtracts 0.5 from each channel; release adds it back, so a white
				// sprite goes to 0.5 grey and returns to 1.
				colorDelta *= -1.0f;
			}
			
			Tint(colorDelta);
		}
	}
	
	private void OnClick()
	{	
		SetSelected(!selected);
	}
	
	private void SetSelected(bool selected)
	{
		// Guarding on a real change keeps the darken/lighten tint from being applied twice in the
		// same direction.
		if(selected != this.selected)
		{
			this.selected = selected;
			
			//invert the tint of the item
			Color colorDelta = new Color(SELECTION_COLOR_DELTA, SELECTION_COLOR_DELTA, SELECTION_COLOR_DELTA, 0);
			
			if(selected == true)
			{
				colorDelta *= -1.0f;
			}
			
			Tint(colorDelta);
			
			//Make the visit button pop out or in
			TweenScale visitScale = visitButton.GetComponent<TweenScale>();
			// Drop any pending hide callback first, so a deselect tween that is interrupted by a
			// reselect cannot deactivate the button afterwards.
			EventDelegate.Remove(visitButton.GetComponent<TweenScale>().onFinished, SetVisitButtonInactive);
			
			if(selected == true)
			{
				if(ElementSelected != null)
				{
					ElementSelected(this);
				}
				
				visitButton.SetActive(true);
				visitScale.PlayForward();
			}
			else
			{
				// The button is only deactivated once the reverse scale tween finishes, so it can
				// visibly shrink first.
				EventDelegate.Add(visitButton.GetComponent<TweenScale>().onFinished, SetVisitButtonInactive);
				visitScale.PlayReverse();
			}
		}
	}
	
	private void SetVisitButtonInactive()
	{
		visitButton.SetActive(false);
	}
	
	//tint takes in our color deltas, and adds them to the sprites
	private void Tint(Color deltaColor)
	{
		frame.color += deltaColor;
		backing.color += deltaColor;
		itemFrame.color += deltaColor;
		itemBacking.color += deltaColor;
		itemLabelBacking.color += deltaColor;
		itemSprite.color += deltaColor;
		sellerSprite.color += deltaColor;
		currencySprite.color += deltaColor;
		
		countLabel.color += deltaColor;
		itemLabel.color += deltaColor;
		costLabel.color += deltaColor;
		sellerNameLabel.color += deltaColor;
	}
	
	public void Init(Market.MarketListing listing, int slotIndex)
	{
        itemSprite.load(GameServerState.Instance.getStaticData().getItemByID(listing.itemId).IconRef);
		costLabel.text = listing.price.ToString();
	}
	
	public void Select()
	{
		SetSelected(true);
	}
	
	public void Deselect()
	{
		SetSelected(false);
	}
}
