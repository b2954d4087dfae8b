/*
 * Provides a slider-only quantity picker. The slider's 0..1 value is the state, and Count maps it
 * into min..max. Init sets the range and the end labels, configures the steps, snaps the slider
 * and immediately raises QuantityChanged. SetEnabled tints every child widget and toggles child
 * colliders. Subclasses can override Count and SetEnabled.
 */
using System;
using UnityEngine;
using Game;
using UnityCommon.Singleton;

public class ItemQuantitySlider : MonoBehaviour
{

	public UISlider slider;
    public UILabel minLabel;
	public UILabel maxLabel;

    public class QuantityChangedArgs : EventArgs
    {
        public int quantity;
    }

    public delegate void QuantityChangedDelegate(QuantityChangedArgs args);
    public event QuantityChangedDelegate QuantityChanged;

    private Game.EntityStatic entityStatic;
	private bool enabled = true;

    protected int min = 1;
	protected int max = 99;




	private void UpdateSliderStatus(){
		if (slider == null) {
			return;
		}
		int quantity = Count ();
		// Count is itself derived from slider.value, so this snaps the slider onto a whole
		// quantity. With min 1 and max 3, a value of 0.4 gives Count 2 and moves the slider to
		// 0.5.
		float p = max == min ? 0f : ((float) quantity - (float) min) / ((float)max - (float)min);
		slider.value = p;
	}

	//method is here instead of the TabButton because images are eventually switched to children objects on init
	private void SetButtonEnabled (UIButton button, bool enabled){
		foreach (UI2DSprite background in button.GetComponentsInChildren<UI2DSprite> ()) {
			background.color = enabled ? Color.white : Color.gray;
		}
		button.enabled = enabled;
	}

    public void Init(int min, int max)
    {
        this.min = min;
        this.max = max;

        if(minLabel != null) {
            minLabel.text = min.ToString();
        }

        if (maxLabel != null) {
			maxLabel.text = max.ToString();
		}

        InitializeSlider(min, max);
    }

	public void SliderValueChanged(){
		SendQuantityChanged ();
	}

    public virtual int Count()
    {
        // With min 1, max 99 and a slider value of 0.5, this gives 1 + 49 = 50.
        return min + Mathf.RoundToInt((max - min) * slider.value);
    }

    public virtual void SetEnabled(bool enabled)
    {
        // Returning early stops repeated calls with the same flag from compounding the
        // multiplicative tint. The flag starts true, so a first SetEnabled(true) does nothing.
        if(this.enabled == enabled) {
            return;
        }

        this.enabled = enabled;

        // These colors multiply the existing colors. Disabling halves RGB and enabling doubles it,
        // so a 0.8 channel goes to 0.4 and back to 0.8.
        Color enabledColor = new Color(2f, 2f, 2f, 1f);
        Color disabledColor = new Color(0.5f, 0.5f, 0.5f, 1f);

        Transform[] transforms = transform.GetComponentsInChildren<Transform>();
        foreach (Transform t in transforms) {
            UILabel label = t.GetComponent<UILabel>();
            if(label != null) {
                label.effectColor *= enabled ? enabledColor : disabledColor;
            }
            UIWidget widget = t.GetComponent<UIWidget>();
            if(widget != null) {
                // UILabel is a UIWidget, so a label gets both its effect color and its main color
                // scaled.
                widget.color *= enabled ? enabledColor : disabledColor;
            }
            BoxCollider collider = t.GetComponent<BoxCollider>();
            if(collider != null) {
                collider.enabled = enabled;
            }
        }
    }

    protected void InitializeSlider(int min, int max)
    {
        int steps = (max - min) + 1;
        if (slider)
        {
            slider.numberOfSteps = steps > 20 ? 0 : steps;
            UpdateSliderStatus();
            // Raises QuantityChanged right away so listeners receive the initial count.
            SliderValueChanged();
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
