/*
 * Category picker. When there is more than one entity type, Init builds one CategoryEntryScript
 * row per type and titles the widget with the first type's localized name. The list always starts
 * hidden. Choosing a row hides the list, retitles the widget and raises CategoryChanged with the
 * chosen type.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityCommon.Singleton;
using Game.Shared;

public class CategoryWidgetScript : MonoBehaviour {

    public GameObject categoryEntryPrefab;
    public UILabel title;
    public UIGrid categoryGrid;
    public UIButton categoryButton;

    Game.Shared.EntityType activeCategory;

    public class CategoryChangedArgs : System.EventArgs {
        public Game.Shared.EntityType EntityType { get; set; }
    }

    public delegate void CategoryChangedDelegate(CategoryChangedArgs args);
    public event CategoryChangedDelegate CategoryChanged;

    public void Init(List<Game.Shared.EntityType> categories) {

        // With a single category the toggle button is hidden and only the title is set; with an
        // empty list the title keeps its current text.
        if (categories.Count > 1) {
            // only show the button if we have more entities
            foreach (Game.Shared.EntityType i in categories) {
                if (categories[0] == i) {
                    title.text = SOLVEDEXLocalization.Instance.getString("ENTITY_TYPE_" + i);
                }
                GameObject entryObject = NGUITools.AddChild(categoryGrid.gameObject, categoryEntryPrefab);
                CategoryEntryScript entryScript = entryObject.GetComponent<CategoryEntryScript>();
                entryScript.Init(i);
                entryScript.CategorySelected += new CategoryEntryScript.CategorySelectedDelegate(ces_CategorySelected);
            }
            categoryGrid.Reposition();

            categoryButton.gameObject.SetActive(true);
        } else {
            categoryButton.gameObject.SetActive(false);
            if (categories.Count > 0) {
                title.text = SOLVEDEXLocalization.Instance.getString("ENTITY_TYPE_" + categories[0].ToString());
            } 
        }

        SetCategoryListActive(false);
    }



    public void ToggleCategoryList() {
        // Flips the list's own active flag, so each call opens or closes it.
        SetCategoryListActive(!categoryGrid.gameObject.activeSelf);
    }

    public void SetCategoryListActive(bool active) {
        categoryGrid.gameObject.SetActive(active);
    }

    void ces_CategorySelected(Game.Shared.EntityType entityType) {
        SetCategoryListActive(false);
        // The title update sits inside the listener check, so without a CategoryChanged subscriber
        // a selection only hides the list.
        if (CategoryChanged != null) {
            CategoryChangedArgs args = new CategoryChangedArgs();
            args.EntityType = entityType;
            title.text = SOLVEDEXLocalization.Instance.getString("ENTITY_TYPE_" + entityType);
            CategoryChanged(args);
        }
    }
}
