/*
 * Market menu that lays out numItems item slots in pages of eight inside a scrolling grid, with
 * one page icon per page that highlights when its page is centred. It tracks a single selected
 * item: picking another item deselects the previous one, and starting a drag deselects the current
 * one. Start wires the centring and drag callbacks, then builds the pages before the icons,
 * because the icon count follows the page count.
 */
using UnityEngine;
using Game;

public class MarketMenuScript : MenuStructureScript {
	public int numItems;
	
	public GameObject pageObjectPrefab;
	public GameObject marketItemPrefab;
	public GameObject marketPagePrefab;
	
	public UIGrid outerGrid;
    public UIGrid pageIconGrid;
	
	public UIScrollView scrollView;
	
	private MarketItemScript selectedItem = null;
	
	private const int ITEMS_PER_PAGE = 8;
	
	// Use this for initialization
	protected override void Start ()
	{
        selectedItem = null;
		outerGrid.GetComponent<UICenterOnChild>().onCenter = CenteringOn;
		scrollView.onDragStarted = ScreenDragged;
		
		Populate();
        CreatePageIcons();
		
		base.Start();
	}
	
	private void Populate()
	{
		GameObject currentPage = null;
		
		for (int i=0; i<numItems; i++) {
			// A new page starts at each multiple of ITEMS_PER_PAGE, and the previous full page is
			// repositioned at that point. For example, numItems 10 makes two pages holding 8 and 2
			// items.
			if (i % ITEMS_PER_PAGE == 0) {
				if (currentPage != null) {
					currentPage.GetComponent<UIGrid>().Reposition();
				}
				
				currentPage = NGUITools.AddChild(outerGrid.gameObject, marketPagePrefab);
			}
			
			if (currentPage != null) {
				GameObject go = NGUITools.AddChild(currentPage, marketItemPrefab);
				
				MarketItemScript script = go.GetComponent<MarketItemScript>();
                script.ElementSelected += OnElementSelected;

                // Lets dragging an item scroll the whole market view.
                go.GetComponent<UIDragScrollView>().scrollView = scrollView;
			}
		}

		outerGrid.Reposition();
	}

    private void CreatePageIcons()
    {
        for (int i = 0; i < outerGrid.transform.childCount; i++)
        {
            GameObject child = NGUITools.AddChild(pageIconGrid.gameObject, pageObjectPrefab);
            child.name = child.name + "_" + i;
            // Only the first page's icon starts selected, matching the initial scroll position.
            child.GetComponent<PageIconScript>().SetSelected(i == 0);
        }

        pageIconGrid.Reposition();
    }

	private void CenteringOn(GameObject go)
	{
        for (int i = 0; i < outerGrid.transform.childCount; i++)
        {
            // Assumes page icons and pages share indices, with exactly one icon per page as
            // CreatePageIcons builds them.
            PageIconScript script = pageIconGrid.transform.GetChild(i).GetComponent<PageIconScript>();
            script.SetSelected(go == outerGrid.transform.GetChild(i).gameObject);
        }
	}

    private void OnElementSelected(MarketItemScript element)
    {
        // Selecting the item that is already selected changes nothing.
        if (element != selectedItem)
        {
            if (selectedItem != null)
            {
                selectedItem.Deselect();
            }

            selectedItem = element;
        }
    }

    private void ScreenDragged()
    {
        if (selectedItem != null)
        {
            selectedItem.Deselect();
        }
    }
}
