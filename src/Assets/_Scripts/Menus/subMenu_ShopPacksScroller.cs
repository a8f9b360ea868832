/*
 * Cycles a fixed set of shop pack panels horizontally. It advances one panel every six seconds or
 * on a swipe, and a dot per panel marks the selection. Setup fills panels and dots in order and
 * skips null store entries, so itemCount is the number of filled panels and selection wraps within
 * it. Slides are DOTween anchor tweens, and isSliding blocks a new shift until the outgoing
 * panel's tween completes.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;
using DB;

public class subMenu_ShopPacksScroller : MonoBehaviour
{

    #region VARS_AND_PROPS


    #region Integers
    /// <summary>
    /// Horizontal anchored offset where a panel starts or ends off-screen.
    /// </summary>
    private const float panelSlideEndPosX = 562;
    private const float slideTime = 0.3f;
    private const float autoSlideTimeMax = 6f;
    #endregion

    #region Class_Objects
    [SerializeField]
    private listItem_Shop[] shopItemPanels;
	
    [SerializeField]
    private UnityEngine.UI.Image[] selectionDots;
	#endregion
	
	#region BOOLS_AND_INTS
	
	private int selectedIndex = 0;
    private float autoSlideTime = 0f;
    private bool isSliding = false;
    private bool isSwiping = false;
	private int itemCount = 0;
	
	#endregion
	
	#endregion


	public void Setup(StoreDB.StoreObj[] soArr)
    {
		itemCount = 0;
		
		foreach(UnityEngine.UI.Image i in selectionDots)
		{
			i.gameObject.SetActive(false);
		}
		
        for(int i = 0; i < soArr.Length; i++)
        {
            if (soArr[i] == null) continue;

			itemCount++;
			
            // Non-null entries are packed to the front: for [A, null, B], panels 0 and 1 show A
            // and B. The panel and dot arrays need at least as many slots as there are non-null
            // entries.
            shopItemPanels[itemCount - 1].Setup(soArr[i], true, FindObjectOfType<menu_Shop>().BuyItem);
			selectionDots[itemCount - 1].gameObject.SetActive(true);

        }
		
    }


    public void ItemSelected(listItem_Shop lsi)
    {
        // A tap that ends a swipe is ignored, so swiping does not trigger a purchase.
        if (isSwiping) return;
        BloopAnimation.StartBloop(lsi.gameObject);
        lsi.Button_buy();
    }

    /// <summary>
    /// Move selection by one, with the 'direction' used to determine which direction the target panel slides.  Also handles setting selectedIndex.
    /// </summary>
    /// <param name="direction">'r' to handle first -> last transition, 'l' to handle last-> first transition</param>
    void ShiftTargetPanel(char direction)
    {
        if (this.isSliding) return;
		
		// With one panel or none there is nothing to slide to.
		if(itemCount <= 1) return;
		
        autoSlideTime = 0f;
        int previousIndex = this.selectedIndex;
        if (direction == 'r')
        {
            selectedIndex--;
        } else if (direction == 'l')
        {
            selectedIndex++;
        }

		// Wraps around: with 3 panels, moving left from index 2 goes to 0, and moving right from 0
		// goes to 2.
		if(selectedIndex >= itemCount)
			selectedIndex = 0;
		else if(selectedIndex < 0)
			selectedIndex = itemCount -1;
        
		if(previousIndex != selectedIndex)
		{
            // 'l' brings the new panel in from the right (+562) and pushes the old one off to the
            // left; 'r' mirrors this.
            float directionX = direction == 'l' ? panelSlideEndPosX : -panelSlideEndPosX;

            this.isSliding = true;
            shopItemPanels[previousIndex].GetComponent<RectTransform>().DOAnchorPos(new Vector2(-directionX, 0), slideTime,false).OnComplete(()=> {this.isSliding = false; });
            shopItemPanels[selectedIndex].GetComponent<RectTransform>().anchoredPosition =new Vector2(directionX, 0);
            shopItemPanels[selectedIndex].GetComponent<RectTransform>().DOAnchorPos(Vector2.zero,slideTime, false);

            this.selectionDots[previousIndex].color = new Color(1f, 1f, 1f, 0.4f);
            this.selectionDots[selectedIndex].color = Color.white;
        }
    }

    void Update()
    {
		// The timer is also reset by every manual shift, so auto-advance waits a full six seconds
		// after a swipe.
		if((this.autoSlideTime += Time.deltaTime) >= autoSlideTimeMax)
		{
			if(itemCount > 0)
			{
				this.autoSlideTime = 0f;
				this.ShiftTargetPanel('l');
			}
		}
    }
	
    public void MenuSwipped(BaseEventData baseData)
    {
        PointerEventData data = (PointerEventData)baseData;

        if (data.delta.x < 0)
            this.ShiftTargetPanel('l');
        else if (data.delta.x > 0)
            this.ShiftTargetPanel('r');
        this.isSwiping = false;
    }

    public void MenuSwipeStart(BaseEventData gesture)
    {
        this.isSwiping = true;
    }
}
