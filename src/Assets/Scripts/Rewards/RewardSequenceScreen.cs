/*
 * Presents server rewards one card at a time over the scene. Setup stores the response in a static
 * field, disables every screen-space overlay canvas and starts StartSequence. StartSequence waits
 * one second and then runs four category coroutines in order: heroes, currencies, pets, items.
 * Each category sets the card's texts, sprite and glow colour, then awaits DisplayReward, which
 * plays the open animation and waits for a mouse click. When all categories are done, the canvases
 * disabled in Setup are turned back on.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public partial class RewardSequenceScreen : GameMenu {

    public Animator anim;
    public GameObject ChestSkeleton;
    public GameObject CardSkeleton;
    public Text cardQuantity;
    public SpriteSwapper currentItem;
    public Transform textAreaPosition;
    /// <summary>
    /// Captured at the start of StartSequence; DisplayReward tweens the text area back to this
    /// position after each card.
    /// </summary>
    public Vector3 initialTextAreaPosition;
 
    public CanvasGroup cg;
    public Image glowImage;
    /// <summary>
    /// Each category coroutine sets this before DisplayReward, which fades the glow image toward
    /// it.
    /// </summary>
    public Color cardGlowColor;

    public GameObject zoopTextGO;
    public GameObject zoopCounterTextGO;
    public Text zoopText;
    public Text titleText;
    public Text typeText;
    public Text descriptionText;

    Spine.Unity.SkeletonAnimation chestAnim;
    Spine.Unity.SkeletonAnimation cardAnim;
    /// <summary>
    /// Static, so it is shared across instances. Setup writes it and every category coroutine reads
    /// it.
    /// </summary>
    static ServerObjects.ServerObj_Response response;

    public GameObject HeroGO;
    public SpriteSwapper HeroImage;
    

    /// <summary>
    /// Hides the hero objects, clears the glow and caches the Spine components before any card is
    /// shown. Each category is awaited in turn, so cards never overlap.
    /// </summary>
    IEnumerator StartSequence()
    {
        HeroGO.SetActive(false);
        anim.gameObject.SetActive(false);
        glowImage.color = new Color(0, 0, 0, 0);
        initialTextAreaPosition = textAreaPosition.localPosition;
        chestAnim = ChestSkeleton.GetComponent<Spine.Unity.SkeletonAnimation>();
        cardAnim = CardSkeleton.GetComponent<Spine.Unity.SkeletonAnimation>();

        yield return new WaitForSeconds(1.0f);                
        yield return StartCoroutine(DoHeroes());
        yield return StartCoroutine(DoCurrencies());
        yield return StartCoroutine(DoPets());
        yield return StartCoroutine(DoItems());
        
        // Restores only the canvases collected in Setup; canvases created since then are not
        // touched.
        foreach (var canvas in canvasesToDisable)
        {
            canvas.enabled = true;
        }
    }
    /// <summary>
    /// Filled by Setup before the sequence starts, and read when the sequence ends.
    /// </summary>
    List<Canvas> canvasesToDisable;

    public void Setup(ServerObjects.ServerObj_Response resp)
    {
        response = resp;


        // Only overlay canvases are collected, since they draw over the reward scene regardless of
        // camera.
        canvasesToDisable = FindObjectsOfType<Canvas>().Where(cv => cv.renderMode == RenderMode.ScreenSpaceOverlay).ToList();
        foreach (var cv in canvasesToDisable)
        {
            cv.enabled = false;
        }
        StartCoroutine(StartSequence());

    }

    /// <summary>
    /// Plays the card and chest open animations, waits one second, then fades in the card and glow.
    /// After a click it hides the chest, tweens the text back, fades everything out, and completes
    /// only when the fade has reached zero alpha.
    /// </summary>
    IEnumerator DisplayReward()
    {        
        CardSkeleton.SetActive(true);
        ChestSkeleton.SetActive(true);       
        chestAnim.enabled = true;
        cardAnim.enabled = true;
      
        cardAnim.AnimationName = "open card";
        chestAnim.AnimationName = "open chestcloseup";
        Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_rewardbox_open");
        yield return new WaitForSeconds(1.0f);
        cg.DOFade(1, 0.5f);
        glowImage.DOColor(cardGlowColor, 0.5f);
        // GetMouseButtonDown is true only on the frame of the press, and WaitUntil checks it once
        // per frame.
        yield return new WaitUntil(() => Input.GetMouseButtonDown(0));         
        
        ChestSkeleton.SetActive(false);        
        LeanTween.value(textAreaPosition.gameObject, UpdateCardTextPosition, textAreaPosition.localPosition, initialTextAreaPosition, 0.5f);
        // Kills any glow tween still running from the fade-in, so it cannot fight the fade-out
        // that follows.
        DOTween.Kill(glowImage);
        cg.DOFade(0, 0.5f);
        glowImage.DOColor(new Color(0, 0, 0, 0), 0.5f);
        yield return new WaitUntil(() => cg.alpha <= 0f);
    }

    /// <summary>LeanTween callback: moves the card's text area back toward its starting place.</summary>
    void UpdateCardTextPosition(Vector3 position)
    {
        textAreaPosition.localPosition = position;
    }
    /// <summary>
    /// Shows a card for each item that maps to a character and is a hero piece, using the hero icon
    /// and the character's rarity colour.
    /// </summary>
    IEnumerator DoHeroes()
    {
        if (response.itemsAdded != null)
        { 
            bool hasHero = false;
            foreach (ServerObjects.itemsAddedObj item in response.itemsAdded)
            {
                var itemData = DB.ItemDB.GetItem(item.itemID);
                var c = GSCharacter.ByTokenID(itemData.ID);

                // Items with no character behind their token are skipped here.
                if (c == null)
                {
                    continue;
                }
                if (itemData.category == (int)ItemCategory.HeroPiece)
                {
                    Debug.Log("Hero Unit Piece Found!!");
                    HeroGO.SetActive(true);
                    anim.gameObject.SetActive(true);
                    anim.enabled = true;
                    anim.Play("electric_current");
                    var path = ResourcePaths.PATH_HERO_ICONS + c.image;
                    HeroImage.SetSprite(path);
                    cardGlowColor = c.rarityColor;
                    yield return StartCoroutine(DisplayReward());
                }
            }
            if (hasHero)
            {
                yield return new WaitUntil(() => Input.GetMouseButtonDown(0));
            }
        }

        // Runs whether or not any hero was shown, so the hero objects are hidden before the other
        // categories.
        HeroGO.SetActive(false);
        anim.gameObject.SetActive(false);
        anim.enabled = false;
    }

    IEnumerator DoCurrencies()
    {
        bool hasCurrency = false;
        if (response.curAdded != null)
        {
            foreach (ServerObjects.currAddedObj currencies in response.curAdded)
            {
                // Entries with an amount of zero or less produce no card.
                if (currencies.amount > 0)
                {
                    hasCurrency = true;
                    Debug.Log("Currency Found!!");
                    descriptionText.text = string.Empty;
                    typeText.text = "RESOURCES";
                    cardQuantity.text = "x" + currencies.amount.ToString();
                    // Zero alpha, so currency cards show no visible glow.
                    cardGlowColor = new Color(1, 1, 1, 0);
                    Debug.Log("Currency type = " + currencies.currencyType);
                    var title = string.Empty;

                    // Picks the icon and title by currency type. An unknown type logs an error,
                    // leaves the title empty and keeps the previous sprite.
                    switch (currencies.currencyType)
                    {
                        case (int)Currency.Type.TOKEN:
                            currentItem.SetSprite(ResourcePaths.PATH_ITEM_AND_CURRENCY + "UI_Eco_DaveCoin");
                            title = "DaveCoin";
                            break;
                        case (int)Currency.Type.COINS:
                            currentItem.SetSprite(ResourcePaths.PATH_ITEM_AND_CURRENCY + "UI_Eco_Coin");
                            title = "COINS";
                            break;
                        case (int)Currency.Type.MONIES:
                            currentItem.SetSprite(ResourcePaths.PATH_ITEM_AND_CURRENCY + "UI_Eco_Crowns");
                            title = "CROWNS";
                            break;
                        default:
                            Debug.LogError("trying to load an icon for an unknown currency: " + currencies.currencyType);
                            break;
                    }

                    titleText.text = title;
                    yield return StartCoroutine(DisplayReward());
                }
            }
        }

        if (hasCurrency)
        {
            yield return new WaitUntil(() => Input.GetMouseButtonDown(0));
        }
    }

    IEnumerator DoPets()
    {

        bool hasPet = false;
        if (response.petAdded != null)
        {
            foreach (Pet petAdded in response.petAdded)
            {
                // Null entries are skipped.
                if (petAdded != null)
                {
                    hasPet = true;
                    Debug.Log("Pet Found!!");
                    // The name and rarity come from static pet data looked up by id, while the
                    // glow colour and icon come from the response entry.
                    var pet = GSStaticData<GSPet>.ByID(petAdded.id);
                    titleText.text = pet.name;
                    typeText.text = pet.rarity;
                    descriptionText.text = "pet description";
                    cardQuantity.text = "Unlock";

                    Debug.Log("RARITY COLOR = " + petAdded.rarityColor);
                    Debug.Log("RARITY  = " + petAdded.rarity);

                    cardGlowColor = petAdded.rarityColor;


                    currentItem.SetSprite(ResourcePaths.PATH_PET_ICONS + petAdded.image);
                    yield return StartCoroutine(DisplayReward());
                }
            }
        }

        if (hasPet)
        {
            yield return new WaitUntil(() => Input.GetMouseButtonDown(0));
        }
    }

    /// <summary>
    /// Returns at once when the response has no items.
    /// </summary>
    IEnumerator DoItems()
    {
        if (response.itemsAdded == null)
        {
            yield break;
        }

        bool hasHeroPiece = false;
        foreach (ServerObjects.itemsAddedObj item in response.itemsAdded)
        {
            var itemData = DB.ItemDB.GetItem(item.itemID);
            // Selects every category except hero pieces, which are left to DoHeroes.
            if (itemData.category != (int)ItemCategory.HeroPiece)
            {
                hasHeroPiece = true;

                Debug.Log("Hero Unit Piece Found!!");
                
                titleText.text = itemData.name;
                typeText.text = itemData.rarity.ToString();
                descriptionText.text = itemData.description;

                cardGlowColor = new Color(1, 1, 0, 1);
                
                currentItem.SetSprite(DB.ItemDB.LoadSpriteImageName(itemData.ID));

                yield return StartCoroutine(DisplayReward());
            }
        }

        // After the last card, one further click is required before the sequence continues.
        if (hasHeroPiece)
        {
            yield return new WaitUntil(() => Input.GetMouseButtonDown(0));
        }
    }

}
