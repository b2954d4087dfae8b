/*
 * Fills a recipe detail panel and animates it in. Init shows the first reward's localized name and
 * icon and the recipe's base time. It then adds one requirement entry per recipe requirement under
 * the grid. On Start the panel slides up 20 units into its laid-out position while fading in.
 */
using UnityEngine;
using Game;

public class RecipeRequirementScript : MonoBehaviour
{
    public GameObject requirementPrefab;

    public UI2DSprite itemSprite;
    public UILabel itemName;
    public UILabel timeRequired;
    public UIGrid requirementGrid;

    private RecipeStatic recipeStatic;

    private TweenPosition positionTween;
    private TweenAlpha alphaTween;

    void Awake()
    {
        positionTween = GetComponent<TweenPosition>();
        alphaTween = GetComponent<TweenAlpha>();
    }

    // Use this for initialization
    void Start()
    {
        // The current layout position becomes the tween's end, and the start is set 20 units below
        // it, so the slide finishes exactly where the panel was placed.
        positionTween.SetEndToCurrentValue();
        positionTween.from = positionTween.to;
        positionTween.from.y -= 20;
        positionTween.ResetToBeginning();
        positionTween.PlayForward();
        alphaTween.PlayForward();
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Init(RecipeStatic recipe)
    {
        recipeStatic = recipe;

        //set the name, icon name and time values to the first item in the rewards list
        EntityStatic entity = GameServerState.Instance.getStaticData().getItemByID(recipe.getRewards()[0].getDatabaseID());
        itemName.text = SOLVEDEXLocalization.Instance.getString(entity.getName());
        itemSprite.load(entity.IconRef);
        timeRequired.text = recipe.getBaseTime().ToString();

        foreach (InventoryEntity invEntity in recipe.getRequirements())
        {
            EntityStatic entity2 = GameServerState.Instance.getStaticData().getItemByID(invEntity.getDatabaseID());
            GameObject newObj = NGUITools.AddChild(requirementGrid.gameObject, requirementPrefab);
            newObj.GetComponent<RecipeRequirementEntryScript>().Init(invEntity);
        }
        // Called once after every entry is added, so the grid lays out all children in a single
        // pass.
        requirementGrid.Reposition();
    }
}
