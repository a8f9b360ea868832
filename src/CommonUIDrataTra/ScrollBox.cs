/*
 * Builds a scrollable panel in code: on first use it creates a child content box anchored top-left
 * and adds an Image, an optional hidden Mask and a ScrollRect to this object. Added items are
 * reparented into the content box, and Sort places them on a grid, either in rows or in columns. A
 * line wraps after m_LineClamp items or when a row would pass this panel's width. Sort then
 * resizes the content box so the ScrollRect can scroll over it. Every mutator calls Initialize
 * first, so items can be added before Awake has run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

public class ScrollBox : MonoBehaviour
{
	/// <summary>
	/// Chooses the Sort branch: LtoR_TtoB advances x for each item and wraps down to a new row,
	/// while TtoB_LtoR advances y for each item and wraps right to a new column.
	/// </summary>
	public enum FillType
	{
		LtoR_TtoB,
		TtoB_LtoR,
	}

	/// <summary>
	/// Read only in Initialize to enable one ScrollRect axis; locked enables neither axis.
	/// </summary>
	public enum ScrollDirection
	{
		locked,
		horizontal,
		vertical,
	}

    /// <summary>
    /// Space kept inside the content box: left and top offset the first item, and right and bottom
    /// are added to the final size.
    /// </summary>
    [SerializeField]
    private RectOffset contentInsets;
    /// <summary>
    /// Gap added after each item, x between items in a row and y between lines.
    /// </summary>
    [SerializeField]
    private Vector2 padding = new	Vector2(0f, 0f);
    [SerializeField]
    private bool animated_add;
    [SerializeField]
    private bool animated_remove;
    [SerializeField]
    private List<RectTransform> contentList = new List<RectTransform>();
    [SerializeField]
    private bool m_UseMask = true;
    [SerializeField]
    private ScrollDirection m_ScrollDirection = ScrollDirection.horizontal;
    [SerializeField]
    private FillType m_FillType;
    [SerializeField]
    private int m_LineClamp;    // limit for line, 0:infinity
    // m_LineClamp or over x size of parentRect's then next contents will locate to next line
    [SerializeField]
    private bool m_ParentRectLineClamp;

    private Mask m_Mask;
    private ScrollRect m_ScrollRect;
    private RectTransform m_ContentBox; 

	private RectTransform m_RectTransform;

    private bool m_Initialized;

    /// <summary>
    /// The item is re-anchored top-left so that Sort's anchoredPosition values are offsets from the
    /// content box's top-left corner.
    /// </summary>
    public void AddItem(RectTransform rt)
    {
        Initialize();

        rt.SetParent(m_ContentBox, false);

        SyncAnchorPoints(rt);

        contentList.Add(rt);
        
        Sort(animated_add);
    }

    /// <summary>
    /// The object is destroyed even if it was not in the list, and the remaining items are then
    /// re-laid out.
    /// </summary>
    public void RemoveItem(RectTransform rt)
    {
        Initialize();

        for (int i = 0; i < contentList.Count; ++i)
        {
            if (contentList[i] == rt)
            {
                contentList.RemoveAt(i);
                break;
            }
        }

        Destroy(rt.gameObject);

        Sort(animated_remove);
    }
    
    /// <summary>
    /// Throws if index is outside 0..Count-1, because the list is indexed before any check.
    /// </summary>
    public void RemoveItem(int index)
    {
        Initialize();
        Destroy(contentList[index].gameObject);
        contentList.RemoveAt(index);

        Sort(animated_remove);
    }

    /// <summary>
    /// Does not call Sort, so the content box keeps its previous size until items are added again.
    /// </summary>
    public void Clear()
    {
        Initialize();

        for (int i = 0; i < contentList.Count; ++i)
        {
            Destroy(contentList[i].gameObject);
        }
        contentList.Clear();
    }

    /// <summary>
    /// Returns null for any out-of-range index instead of throwing.
    /// </summary>
    public RectTransform GetItem(int i)
    {
        Initialize();

        if (contentList != null && contentList.Count > 0 && i >= 0 && contentList.Count > i)
        {
            return contentList[i];
        }

        return null;
    }

    public int GetCount()
    {
        if (contentList != null)
        {
            return contentList.Count;
        }

        return 0;
    }

	/// <summary>
	/// Needs m_ScrollRect, which Initialize (run from Awake) creates or finds; the listener
	/// receives the ScrollRect's normalized position.
	/// </summary>
	public void AddValueChangedListener(Action<Vector2> listener)
	{
		m_ScrollRect.onValueChanged.AddListener(
			delegate(Vector2 vec)
			{
				listener(vec);
			});
	}

    public Vector2 GetPadding()
    {
        return padding;
    }

    // pos x, y range : 0~1
    public void ScrollToNormalized(Vector2 pos)
    {
        m_ScrollRect.horizontalNormalizedPosition = pos.x;
        m_ScrollRect.verticalNormalizedPosition = pos.y;
    }

    // i range :0~(GetCount()-1)
    public void ScrollToIndex(int i)
    {
        // Index as a fraction of the count: i=5 of 10 gives 0.5 before it is mapped to the axis.
        if (i < 0 || i >= GetCount()) { return; }

        float returnPos = Mathf.Clamp((((float)i / (float)GetCount())), 0f, 1f);
        if (m_ScrollDirection == ScrollDirection.horizontal)
        {
            // Maps the fraction onto the scrollable range: with content 1000 wide and view 400,
            // 0.5*1000/600 gives 0.833, clamped to 0..1, or 0 if nothing overflows.
            float scrollableX = m_ContentBox.sizeDelta.x - GetComponent<RectTransform>().rect.width;
            returnPos = scrollableX > 0f ? Mathf.Clamp01((returnPos * m_ContentBox.sizeDelta.x) / scrollableX) : 0f;
            m_ScrollRect.horizontalNormalizedPosition = returnPos;
        }
        else if (m_ScrollDirection == ScrollDirection.vertical)
        {
            float boxSizeY = m_ContentBox.sizeDelta.y;
            RectTransform rt = contentList[i];
            float rtBoxY = rt.rect.size.y;

            // Item distance from the bottom of the content, less 1.5 item heights: box 1000, item
            // at y -300, height 100 gives 1000-300-150 = 550.
            returnPos = boxSizeY - (-rt.localPosition.y) - (rtBoxY * 1.5f);

            float contentHeight = GetComponent<RectTransform>().rect.size.y;
            returnPos -= contentHeight * 0.5f;

            float differenceValue = boxSizeY - contentHeight;

            // After subtracting half the view (400 gives 350), dividing by the 600 scrollable
            // height gives 0.583, where 1 is the top; the value is assigned without clamping.
            returnPos /= differenceValue;

            m_ScrollRect.verticalNormalizedPosition = returnPos;
        }
    }

    public RectTransform GetContentBox()
    {
        return m_ContentBox;
    }

    public void SetContentBoxScale(Vector3 aScale)
    {
        if(m_ContentBox != null)
        {
            m_ContentBox.localScale = aScale;
        }
    }

    void Awake()
    {
        Initialize();
    }

    /// <summary>
    /// Idempotent through m_Initialized, so AddItem, RemoveItem, Clear and GetItem can safely call
    /// it each time.
    /// </summary>
    void Initialize()
    {
        if(m_Initialized) { return; }

        m_RectTransform = GetComponent<RectTransform>();

        // The content box is created at runtime and becomes ScrollRect.content; items must be
        // parented under it to scroll.
        GameObject contentBoxObj = new GameObject("contentBox");
        m_ContentBox = contentBoxObj.AddComponent<RectTransform>();
		m_ContentBox.SetParent(m_RectTransform);

        SyncAnchorPoints(m_ContentBox);

        m_ContentBox.localPosition = Vector3.zero;
        m_ContentBox.anchoredPosition = Vector2.zero;
        m_ContentBox.localScale = new Vector3(1f, 1f, 1f);
        m_ContentBox.localEulerAngles = Vector3.zero;

        // The Image is the graphic the Mask clips with, and it gives pointer events something to
        // hit for dragging.
        if (m_RectTransform.gameObject.GetComponent<Image>() == null)
        {
            m_RectTransform.gameObject.AddComponent<Image>();
        }

        if (m_UseMask)
        {
            m_Mask = m_RectTransform.gameObject.GetComponent<Mask>();
            if (m_Mask == null)
            {
                m_Mask = m_RectTransform.gameObject.AddComponent<Mask>();
            }

            Image maskImage = m_Mask.gameObject.GetComponent<Image>();
            m_Mask.showMaskGraphic = false;
        }
        else
        {
            // Without a mask the Image stays but is made fully transparent.
            GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
        }

        m_ScrollRect = m_RectTransform.gameObject.GetComponent<ScrollRect>();
        if (m_ScrollRect == null)
        {
            m_ScrollRect = m_RectTransform.gameObject.AddComponent<ScrollRect>();
        }

        m_ScrollRect.content = m_ContentBox;
        m_ScrollRect.horizontal = (m_ScrollDirection == ScrollDirection.horizontal);
        m_ScrollRect.vertical = (m_ScrollDirection == ScrollDirection.vertical);

        m_Initialized = true;

        if (contentInsets == null)
        {
            contentInsets = new RectOffset(0, 0, 0, 0);
        }
    }

	/// <summary>
	/// Lays out every item from the top-left inset in list order, then sets the content box size
	/// from the furthest position reached; with animated set, items tween there over 0.35 s instead
	/// of jumping.
	/// </summary>
	public void Sort(bool animated)
    {
        if (contentList == null || contentList.Count <= 0) { return; }

        RectTransform rt = null;
        if (GetComponent<RectTransform>() != null)
        {
            rt = GetComponent<RectTransform>();
        }

        if (rt == null) { return; }

        Vector2 contentBoxSize = Vector2.zero;
        // Top inset is negated because positions grow downward from a top-left anchor.
        Vector2 pos = new Vector2(contentInsets.left, -contentInsets.top);

        int lineClampCounter = 0;
        float maxHeightForOneColumn = 0f;
        for (int i = 0; i < contentList.Count; i++)
        {
            Vector2 size = contentList[i].sizeDelta;
            switch (m_FillType)
            {
                case FillType.TtoB_LtoR:
                    // check clamp
                    if ((m_LineClamp > 0 && m_LineClamp <= lineClampCounter))
                    {
                        // On wrap the column moves right by this item's scaled width plus padding,
                        // and y restarts at 0 rather than at the top inset.
                        pos.x += ((size.x) * contentList[i].localScale.x) + padding.x;
                        pos.y = 0;
                        lineClampCounter = 0;
                    }

                    if (!animated)
                    {
                        contentList[i].anchoredPosition = pos;
                    }
                    else
                    {
                        contentList[i].DOAnchorPos(pos, 0.35f);
                    }
                    // Y advances by the unscaled height, unlike the scaled x step.
                    pos.y -= contentList[i].sizeDelta.y + padding.y;
                    break;

                case FillType.LtoR_TtoB:
                    // Scaled width plus padding is both the wrap test and the x advance for this
                    // item.
                    float detectWidth = ((contentList[i].sizeDelta.x) * contentList[i].localScale.x) + padding.x;
                    // check clamp
                    if ((m_LineClamp > 0 && m_LineClamp <= lineClampCounter) || (m_ParentRectLineClamp && ((pos.x + detectWidth) >= rt.rect.width)))
                    {
                        pos.x = contentInsets.left;
                        // New row drops by the tallest scaled item of the previous row: clamp 3,
                        // items 100x50, padding (10,5) place x at 0, 110, 220, and the 4th item at
                        // x 0, y -55.
                        pos.y -= (maxHeightForOneColumn + padding.y);
                        maxHeightForOneColumn = 0;   // set 0 because it is new line
                        lineClampCounter = 0;
                    }

                    maxHeightForOneColumn = Mathf.Max(maxHeightForOneColumn, size.y * contentList[i].localScale.y);
                    
                    if (!animated)
                    {
                        contentList[i].anchoredPosition = pos;
                    }
                    else
                    {
                        contentList[i].DOAnchorPos(pos, 0.35f);
                    }
                    pos.x += detectWidth;
                    break;
            }

            // Width tracks the furthest x of the same sign, measured after the advance, so it
            // includes the trailing padding.
            if ((pos.x > 0f && pos.x > contentBoxSize.x) ||
                (pos.x < 0f && pos.x < contentBoxSize.x))
            {
                contentBoxSize.x = pos.x;
            }

            // Height is set to the current line offset plus this item's height only once |pos.y|
            // exceeds it, so a single top row with zero top inset leaves it at 0.
            if (Mathf.Abs(pos.y) > contentBoxSize.y)
            {
                contentBoxSize.y = Mathf.Abs(pos.y) + Mathf.Abs(size.y);
            }

            lineClampCounter++;
        }

        contentBoxSize.x += contentInsets.right;
        contentBoxSize.y += contentInsets.bottom;

        m_ContentBox.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, contentBoxSize.x);
        m_ContentBox.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, contentBoxSize.y);
    }

    /// <summary>
    /// Top-left anchor and pivot with zeroed position and rotation, shared by the content box and
    /// every item.
    /// </summary>
    private void SyncAnchorPoints(RectTransform rt)
    {
        rt.localPosition = Vector3.zero;
        rt.localRotation = Quaternion.identity;
        rt.anchorMax = new Vector2(0f, 1f);
        rt.anchorMin = new Vector2(0f, 1f);
        rt.pivot = new Vector2(0f, 1f);
    }
}
