/*
 * Shows a vertical list of data objects while keeping only views for visible rows. AddItems stacks
 * each data object below the last by its Size(), which fixes its y position and grows the content
 * box. On every scroll, UpdateVisible turns the ScrollRect position into a pixel offset, frees the
 * views of rows that left the window and gives rows that entered it a view. These views come from
 * a pool per data type, built from that type's prefab and filled by calling Setup through
 * reflection. The row nearest the viewport middle is reported through onScroll. Update plays a
 * staggered scale and fade-in for rows added with animation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Reflection;

/*
 * A vertical scrollbox that uses reusable prefabs to show items
 */


internal class DataSourceInternal
{
    /// <summary>
    /// Pairs one data object with its laid-out top y (positive downward from the content top) and
    /// the view currently showing it, if any.
    /// </summary>
    public ScrollBox2DataSource externalData;
    public float yPosition;
    public ListItemInternal listItem;
    /// <summary>
    /// Every item of one AddItems call shares this time, which Update uses to find where that batch
    /// starts.
    /// </summary>
    public float timeAdded;
    public bool animated;
}

/// <summary>
/// A pooled view; a null dataSource marks it free for reuse by any row of the same data type.
/// </summary>
internal class ListItemInternal
{
    public object externalListItem;
    public RectTransform rectTransform;
    public DataSourceInternal dataSource;

    public void CleanUp() {
        if (rectTransform != null) {
            rectTransform.gameObject.SetActive(false);
        }
        dataSource = null;
    }
}

public class ScrollBox2 : MonoBehaviour
{
    public RectOffset contentInsets;
    public float spacing;
    public bool useMask;
    
    bool initialized;
    Mask mask;
    ScrollRect scrollRect;
    RectTransform contentBox;
    RectTransform rectTransform;
    /// <summary>
    /// Running bottom edge of the stacked rows, starting at the top inset.
    /// </summary>
    float bottomY;
    Vector2 contentBoxSize;
    /// <summary>
    /// Size of the most recent batch, which spreads the animation delays across that batch.
    /// </summary>
    int lastCountAdded;

    List<DataSourceInternal> data = new List<DataSourceInternal>();
    List<int> visibleIndices = new List<int>();

    /// <summary>
    /// View pools keyed by the runtime type of the data object.
    /// </summary>
    Dictionary<System.Type, List<ListItemInternal>> scrollBoxItems = new Dictionary<System.Type, List<ListItemInternal>>();

    Dictionary<System.Type, GameObject> prefabs = new Dictionary<System.Type, GameObject>();

    float slamDownAnimationDuration = 0.18f;
    float durationToFillPerElement = 0.04f;
    float animationSpreadCurve = 0.8f;

    public delegate void OnScrollDelegate(ScrollBox2DataSource centerItemData);
    public event OnScrollDelegate onScroll;

    /// <summary>
    /// Pixels scrolled down from the content top; UpdateVisible measures visibility against this
    /// window.
    /// </summary>
    public float contentOffset { get; protected set; }
    
    void Awake() {
        Initialize();
    }

    void Initialize() {
        if (initialized) {
            return;
        }

        rectTransform = GetComponent<RectTransform>();

        GameObject contentBoxObj = new GameObject("contentBox");
        contentBox = contentBoxObj.AddComponent<RectTransform>();
        contentBox.SetParent(rectTransform);

        SetUpAnchorPoints(contentBox);

        contentBox.localPosition = Vector3.zero;
        contentBox.anchoredPosition = Vector2.zero;
        contentBox.localScale = new Vector3(1f, 1f, 1f);
        contentBox.localEulerAngles = Vector3.zero;

        if (rectTransform.gameObject.GetComponent<Image>() == null) {
            rectTransform.gameObject.AddComponent<Image>();
        }

        if (useMask) {
            mask = rectTransform.gameObject.GetComponent<Mask>();
            if (mask == null) {
                mask = rectTransform.gameObject.AddComponent<Mask>();
            }

            Image maskImage = mask.gameObject.GetComponent<Image>();
            mask.showMaskGraphic = false;
        } else {
            GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
        }

        scrollRect = rectTransform.gameObject.GetComponent<ScrollRect>();
        if (scrollRect == null) {
            scrollRect = rectTransform.gameObject.AddComponent<ScrollRect>();
        }

        scrollRect.content = contentBox;
        scrollRect.horizontal = false;
        scrollRect.vertical = true;

        if (contentInsets == null) {
            contentInsets = new RectOffset(0, 0, 0, 0);
        }

        contentBoxSize = new Vector2(rectTransform.sizeDelta.x, contentInsets.top + contentInsets.bottom);
        bottomY = contentInsets.top;
        contentBox.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, contentBoxSize.x);
        contentBox.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, contentBoxSize.y);

        initialized = true;
    }

    void OnEnable() {
        scrollRect.onValueChanged.AddListener(OnScroll);
    }

    void OnDisable() {
        scrollRect.onValueChanged.RemoveListener(OnScroll);
    }

    void OnScroll(Vector2 position) {
        float height = rectTransform.rect.size.y;

        // Normalized y is 1 at the top: content 1000, view 400 and y 0.25 give 600*0.75 = 450.
        contentOffset = (contentBoxSize.y - height) * (1f - position.y);

        UpdateVisible();
    }

    void SetUpAnchorPoints(RectTransform rt, bool centerPivot = false) {
        rt.localPosition = Vector3.zero;
        rt.localRotation = Quaternion.identity;
        rt.anchorMax = new Vector2(0f, 1f);
        rt.anchorMin = new Vector2(0f, 1f);
        // List items use a centre pivot, so anchoredPosition places their centre and the scale
        // animation grows from the centre.
        rt.pivot = centerPivot ? new Vector2(0.5f, 0.5f) : new Vector2(0f, 1f);
        rt.localScale = Vector3.one;
    }

    public void AddItems<T>(List<T> data, GameObject prefab, bool animated = false)
        where T: ScrollBox2DataSource 
    {
        Initialize();

        if (data == null || data.Count == 0) { return; }

        float time = Time.time;
        foreach (T itemData in data) {
            DataSourceInternal dataSource = new DataSourceInternal();
            dataSource.externalData = itemData;
            dataSource.timeAdded = time;
            dataSource.animated = animated;
            PositionY(dataSource);
            this.data.Add(dataSource);
        }

        // Only the runtime type of data[0] gets this prefab, so other types in the list must
        // already have one when they become visible.
        prefabs[data[0].GetType()] = prefab;

        lastCountAdded = data.Count;

        UpdateVisible();
    }

    // Scrolls to the given index in the data source
    public void ScrollToIndex(int index)
    {
        if (data == null || index < 0 || data.Count <= index) {
            Debug.LogError("Attempting to scroll to a ScrollBox2 index of data that doesn't exist, or index " + index + " is out of range");
            return;
        }

        float scrollableY = contentBoxSize.y - rectTransform.rect.size.y;
        // Converts the row's top y into a normalized position: content 1000, view 400, row at 300
        // give 1-300/600 = 0.5; the value is 1 when nothing overflows.
        scrollRect.verticalNormalizedPosition = scrollableY > 0f ? Mathf.Clamp01(1f - (data[index].yPosition / scrollableY)) : 1f;

        UpdateVisible();
    }

    void PositionY(DataSourceInternal dataSource) {
        // Spacing comes before every row, including the first: top inset 10, spacing 5, height 40
        // put rows at 15 and 60.
        bottomY += spacing;
        dataSource.yPosition = bottomY;
        bottomY += dataSource.externalData.Size().y;
        contentBoxSize.y = bottomY + contentInsets.bottom;

        contentBox.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, contentBoxSize.y);
    }

    /// <summary>
    /// Destroys every pooled view and resets the stacking origin, so later AddItems start again at
    /// the top inset.
    /// </summary>
    public void Clear() {
        Initialize();

        data.Clear();
        visibleIndices.Clear();

        foreach (List<ListItemInternal> cellList in scrollBoxItems.Values) {
            if (cellList != null) {
                foreach (ListItemInternal cell in cellList) {
                    cell.CleanUp();
                    if (cell.rectTransform != null) {
                        Destroy(cell.rectTransform.gameObject);
                    }
                }
                cellList.Clear();
            }
        }

        scrollBoxItems.Clear();

        bottomY = contentInsets.top;

        UpdateVisible();
    }

    void UpdateVisible() {
        float height = rectTransform.rect.size.y;
        float top = contentOffset;
        float bottom = contentOffset + height;
        float middle = (top + bottom) * 0.5f;

        float minDist = float.MaxValue;
        DataSourceInternal centerItem = null;

        for (int i = 0; i < this.data.Count; i++) {
            var dataSource = data[i];
            // A row is visible if its span from yPosition to yPosition+height overlaps the window
            // at any point, edges included.
            bool visible = !(dataSource.yPosition + dataSource.externalData.Size().y < top || dataSource.yPosition > bottom);

            if (visible) {
                if (!visibleIndices.Any(x => x == i)) {
                    visibleIndices.Add(i);
                }

                float itemMidPoint = dataSource.yPosition + dataSource.externalData.Size().y * 0.5f;

                float yDist = Mathf.Abs(middle - itemMidPoint);
                if (yDist < minDist) {
                    minDist = yDist;
                    centerItem = dataSource;
                }
            } else {
                // A row leaving the window returns its view to the pool by clearing both links.
                if (visibleIndices.Any(x => x == i)) {
                    visibleIndices.Remove(i);
                    var listItem = dataSource.listItem;
                    if (listItem != null) {
                        listItem.CleanUp();
                    }
                    dataSource.listItem = null;
                }
            }
        }

        foreach (int i in visibleIndices) {
            var mainDataSource = data[i];

            // Only rows without a view are set up, so rows that stay visible are not rebuilt on
            // each scroll.
            if (mainDataSource.listItem == null) {
                System.Type type = mainDataSource.externalData.GetType();

                if (!scrollBoxItems.ContainsKey(type)) {
                    scrollBoxItems[type] = new List<ListItemInternal>();
                }
                List<ListItemInternal> itemList = scrollBoxItems[type];

                ListItemInternal listItem = null;
                // Reuses the first free view of this type and instantiates the registered prefab
                // only when none is free.
                foreach (var currentSet in itemList) {
                    if (currentSet.dataSource == null) {
                        listItem = currentSet;
                        break;
                    }
                }

                if (listItem == null) {
                    listItem = new ListItemInternal();
                    var obj = Instantiate(prefabs[type]);
                    listItem.rectTransform = obj.GetComponent<RectTransform>();
                    listItem.rectTransform.SetParent(contentBox.GetComponent<RectTransform>());
                    SetUpAnchorPoints(listItem.rectTransform, true);
                    listItem.externalListItem = obj.GetComponent(mainDataSource.externalData.ListItemType());
                    itemList.Add(listItem);
                }

                listItem.dataSource = mainDataSource;
                mainDataSource.listItem = listItem;

                // Needs a Setup method on the list item component whose parameter is exactly the
                // data object's runtime type; Invoke passes the data object to it.
                MethodInfo method = mainDataSource.externalData.ListItemType().GetMethod("Setup", new Type[] { mainDataSource.externalData.GetType() });
                method.Invoke(listItem.externalListItem, new object[] { mainDataSource.externalData });

                Vector2 itemSize = mainDataSource.externalData.Size();
                // x is the left inset plus half the width and y is negated, because the pivot is
                // centred and the content grows downward.
                mainDataSource.listItem.rectTransform.anchoredPosition = new Vector2(
                    contentInsets.left + (itemSize.x * 0.5f),
                    -(mainDataSource.yPosition + (itemSize.y * 0.5f))
                );
            }

            if (!mainDataSource.listItem.rectTransform.gameObject.activeSelf) {
                mainDataSource.listItem.rectTransform.gameObject.SetActive(true);
            }

        }

        // Applies the animation state in the same call so newly shown views start from their
        // current scale and alpha.
        Update();

        if (centerItem != null) {
            if (onScroll != null) {
                onScroll(centerItem.externalData);
            }
        }
    }

    /// <summary>
    /// Runs each frame as a Unity message and also from UpdateVisible, driving only views whose row
    /// is still marked animated.
    /// </summary>
    void Update() {
        foreach (List<ListItemInternal> cellList in scrollBoxItems.Values) {
            foreach (ListItemInternal cell in cellList) {
                if (cell.dataSource == null) { continue; }
                DataSourceInternal dataSource = cell.dataSource;
                if (!dataSource.animated) { continue; }

                // Position within its batch: the row's index minus the index of the first row with
                // the same timeAdded.
                int index = data.IndexOf(dataSource) - data.FindIndex(x => x.timeAdded == dataSource.timeAdded);

                float delayPerElement = (lastCountAdded > 1) ? (float)index / (float)(lastCountAdded - 1) : 0;

                float durElementsLast = durationToFillPerElement * data.Count;
                // Batch of 5 with 5 rows in total: index 2 gives 0.5, 0.5^0.8 is about 0.574, and
                // times 0.04*5 that is a delay of about 0.115 s.
                float totalDelayTime = Mathf.Pow(delayPerElement, animationSpreadCurve) * durElementsLast;
                float timeStarted = dataSource.timeAdded + totalDelayTime;

                float progress = Mathf.Clamp01((Time.time - timeStarted) / slamDownAnimationDuration);

                // Over 0.18 s after its delay, each view shrinks from double size to 1 and fades
                // from 0 to full alpha.
                float scale = Mathf.Lerp(2f, 1f, progress);
                cell.rectTransform.localScale = Vector3.one * scale;

                float opacity = Mathf.Lerp(0f, 1f, progress);
                // Alpha is set on each CanvasRenderer reached, so every graphic under the view
                // fades together.
                cell.rectTransform.ApplyRecursively(delegate (Transform t) {
                        CanvasRenderer tCanvasRenderer = t.GetComponent<CanvasRenderer>();

                        if (tCanvasRenderer != null) {
                            tCanvasRenderer.SetAlpha(opacity);
                        }
                    }
                );

                // Clearing the flag stops further work for this row once the animation has
                // finished.
                if (progress == 1) {
                    dataSource.animated = false;
                }
            }
        }
    }
}
