/*
 * Slider whose usable range is the sub-span minBound..maxBound of the full range min..max that it
 * inherits from its base slider. ApplyBounds sizes and centres the track background over that
 * span, and Count maps the slider value into it.
 */
using UnityEngine;

public class BoundItemQuantitySlider : ItemQuantitySlider {
    
    public UIWidget trackParentWidget;
    
    private int minBound = 0, maxBound = 0;

	public int MinBound {
		get {
			return minBound;
		}
	}

	public int MaxBound {
		get {
			return maxBound;
		}
	}

    public void Init(int minLabel, int maxLabel, int minBound, int maxBound)
	{
        ApplyBounds(minBound, maxBound);
        Init(minLabel, maxLabel);
    }
    
    public void ApplyBounds(int minBound, int maxBound) {
        this.minBound = minBound;
        this.maxBound = maxBound;

        float trackProgress = (float)(maxBound - minBound) / (float)(max - min);
        
        int trackWidth = trackParentWidget.width;
        slider.backgroundWidget.width = (int)(trackWidth * trackProgress);
        slider.backgroundWidget.Tick();

		slider.foregroundWidget.Tick();
        slider.ForceUpdate();

        InitializeSlider(minBound, maxBound);

        // Example: min 0, max 100, bounds 20..60 and a 400-wide track give a progress of 0.4 and
        // so a 160-wide background. The centre is (20+20)/100 = 0.4, which gives an x offset of
        // 400*(0.4-0.5) = -40.
        float startPercentage = 0.5f;
        float backgroundCenter = ((float)(minBound - min) + (float)(maxBound - minBound) / 2.0f) / (float)(max - min);
        Vector3 newPosition = new Vector3(trackWidth * (backgroundCenter - startPercentage), 0, 0);
        slider.backgroundWidget.transform.localPosition = newPosition;

		// Set the slider value after adjusting the sizing and position.
        slider.value = 0.5f;
		slider.ForceUpdate();
    }

    public override int Count()
    {
        // The cast truncates, so with bounds 20..60 and a value of 0.5 this returns 40, and
        // maxBound is reached only at value 1.
        return minBound + (int)((maxBound - minBound) * slider.value);
    }
}
