/*
 * Lets the player pick an item quantity through plus and minus buttons, a text input and an
 * optional slider. quantityLabel.text holds the current value. Each change path writes that label,
 * raises QuantityChanged with Count(), then refreshes the button state and the slider. Init resets
 * the value to 1. SetRange sets the bounds and clamps the current value into them. Until SetRange
 * is called, min is 0 and max is 99.
 */
using System;
using UnityEngine;
using Game;
using UnityCommon.Singleton;

public class ItemQuantitySelector : MonoBehaviour
{

    public UIButton plusButton;
    public UIButton minusButton;
    public UI2DSprite itemSprite;
    public UILabel quantityLabel;
    public UIInput quantityInput;
	public UISlider slider;

    public class QuantityChangedArgs : EventArgs
    {
        public int quantity;
    }

    public delegate void QuantityChangedDelegate(QuantityChangedArgs args);
    public event QuantityChangedDelegate QuantityChanged;

    private Game.EntityStatic entityStatic;
    private int min;
    private int max = 99;




    private void UpdateButtonStatus()
    {
        int quantity;
        string v = quantityLabel.text;
        // If the label doesn't parse, both buttons keep their previous state.
        bool parseSuccess = int.TryParse(v, out quantity);

        if (parseSuccess)
        {
            SetButtonEnabled(minusButton, quantity > min);
            // Plus stays enabled only while the quantity is below max, the same bound that typed
            // input and the slider use.
            SetButtonEnabled(plusButton, quantity < max);
        }
    }

	private void UpdateSliderStatus(){
		if (slider == null) {
			return;
		}
		int quantity = Count ();
		// Maps the quantity into 0..1; with min 1, max 11 and quantity 6 this gives 0.5. If max
		// equals min the slider stays at 0.
		float p = max == min ? 0f : ((float)quantity-(float)min) / ((float)max - (float)min);
		slider.value = p;
	}

	//method is here instead of the TabButton because images are eventually switched to children objects on init
	private void SetButtonEnabled (UIButton button, bool enabled){
		// Greys every UI2DSprite under the button and also turns off the UIButton component.
		foreach (UI2DSprite background in button.GetComponentsInChildren<UI2DSprite> ()) {
			background.color = enabled ? Color.white : Color.gray;
		}
		button.enabled = enabled;
	}

    public void Init(Game.EntityStatic entity)
    {
        entityStatic = entity;
        itemSprite.load(entity.IconRef);

        if (entity.fontProperties != null)
        {
            FontProperties.ApplyProperties(entity.fontProperties, quantityLabel);
        }

        // Both the label and the input start at "1" whatever the range is; a later SetRange clamps
        // this value.
        quantityLabel.text = quantityInput.value = "1";
        SendQuantityChanged();
    }

    public void SetRange(int min, int max)
    {
        this.min = min;
        this.max = max;

		// A range of 1 to 10 gives 10 steps. A range wider than 20 values gets 0, so the slider
		// does not snap to one position per value.
		int steps = (max - min) + 1;
		if (slider) {
			slider.numberOfSteps = steps > 20 ? 0 : steps;
			UpdateSliderStatus ();
		}

        // Clamping runs before the button refresh so the enabled state reflects the value inside
        // the new range.
        ApplyInputClamp();
        UpdateButtonStatus();
    }

	public void SliderValueChanged(){
        if(max == min) {
            quantityLabel.text = min.ToString();
        }
        else {
            // Maps the slider's 0..1 value back into the range; with min 1, max 11 and a value of
            // 0.5 this gives 6.
            quantityLabel.text = Mathf.RoundToInt(min + (slider.value * (max - min))).ToString();
        }
		SendQuantityChanged ();
		UpdateButtonStatus ();
	}

    public void IncrementCount()
    {
        // Bounds aren't checked here. UpdateButtonStatus then greys out the button once a bound is
        // reached. long.Parse throws if the label is not numeric.
        long value = long.Parse(quantityLabel.text);
        quantityLabel.text = (value + 1).ToString();
        SendQuantityChanged();
        UpdateButtonStatus();
        UpdateSliderStatus();
    }

    public void DecrementCount()
    {
        long value = long.Parse(quantityLabel.text);
        quantityLabel.text = (value - 1).ToString();
        SendQuantityChanged();
        UpdateButtonStatus();
		UpdateSliderStatus ();
    }

    public void SetTextInput(string input)
    {
        int value;
        // Non-integer input is ignored and the label is left unchanged.
        bool isValid = int.TryParse(input, out value);

        if (isValid)
        {
            quantityLabel.text = quantityInput.value = input;
            TextInputUpdated();
        }
    }

    public void TextInputUpdated()
    {
        int value;
        bool isValid = int.TryParse(quantityLabel.text, out value);

        if (isValid)
        {
            // With min 1 and max 10, a typed 15 becomes 10; an unparsable label resets to "1".
            value = Mathf.Clamp(value, min, max);
            quantityLabel.text = value.ToString();
        }
        else
        {
            quantityLabel.text = "1";
        }

        // Writes the result back so the input field shows the clamped value.
        quantityInput.value = quantityLabel.text;

        SendQuantityChanged();
        UpdateButtonStatus();
        UpdateSliderStatus();
    }

    public void ApplyInputClamp()
    {
        int value;
        bool isValid = int.TryParse(quantityLabel.text, out value);

        if (isValid)
        {
            // Acts only when the value is out of range, so a value already in range raises no
            // event here.
            if (value < min)
            {
                SetTextInput(min.ToString());
                TextInputUpdated();
            }
            else if (value > max)
            {
                SetTextInput(max.ToString());
                TextInputUpdated();
            }
        }
    }

    public EntityStatic Entity()
    {
        return entityStatic;
    }

    public int Count()
    {
        int count;
        bool parseSuccess = int.TryParse(quantityLabel.text, out count);

        if (parseSuccess)
        {
            return count;
        }
        else
        {
            // An unparsable label counts as 0.
            return 0;
        }
    }

    void SendQuantityChanged()
    {
        if (QuantityChanged != null)
        {
            QuantityChangedArgs arg = new QuantityChangedArgs();
            arg.quantity = Count();
            QuantityChanged(arg);
        }
    }
}
