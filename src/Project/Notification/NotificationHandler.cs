/*
 * Shows badge objects for the notification counts held by NotificationManager. Start sizes a
 * type-by-category count table and picks either prefab instances or the custom badge objects. It
 * then checks in with the manager, which calls UpdateNotifications with the current list for each
 * type and category. UpdateNotifications stores the summed quantity in the table, and
 * DisplayNotifications totals each type across categories to toggle and label the badges. The
 * static SetAssociatedID overloads retarget ID-based handlers under a GameObject and ask the
 * manager to push fresh counts.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class NotificationHandler : MonoBehaviour {

    /// <summary>
    /// When true, only notifications whose m_AssociatedID equals this handler's ID are counted, and
    /// clearing targets just that ID; when false, every notification in the associated categories
    /// counts.
    /// </summary>
    [SerializeField] private bool m_IDBasedHandler;
    /// <summary>
    /// Stays -1 until SetAssociatedID runs; ButtonClearNewNotifications refuses to act while an
    /// ID-based handler still has a negative ID.
    /// </summary>
    [NonSerialized] public int m_AssociatedID = -1;

    /// <summary>
    /// If either custom object is assigned, both are used in place of prefab instances, and their
    /// Text children are never rewritten.
    /// </summary>
    [SerializeField] private GameObject m_CustomNewNotification;
    [SerializeField] private GameObject m_CustomActionAvailableNotification;

    [SerializeField] private NotificationManager.NotificationCategory[] m_AssociatedCategories = new NotificationManager.NotificationCategory[] {};
    /// <summary>
    /// UpdateNotifications returns early for these types, so their table entries stay at their last
    /// value, which is 0 after Start.
    /// </summary>
    [SerializeField] private NotificationManager.NotificationType[] m_IgnoredTypes = new NotificationManager.NotificationType[] {}; 

    private GameObject m_NewNotification;
    private GameObject m_ActionAvailableNotification;

    /// <summary>
    /// Indexed [type, category] by enum value; it is 0x0 until Start sizes it, so counts can only
    /// be stored after Start.
    /// </summary>
    private int[,] m_NotificationCounts = new int[0,0];

    public static void SetAssociatedID(GameObject gameObject, NotificationManager.NotificationCategory category, int associatedID) {

        // Passing true includes inactive children, so handlers on hidden UI are retargeted too.
        NotificationHandler[] notificationHandlers = gameObject.GetComponentsInChildren<NotificationHandler>(true);
        foreach (NotificationHandler notificationHandler in notificationHandlers) {

            if (notificationHandler.m_IDBasedHandler == false) {
                continue;
            }

            bool isHandlerForCategory = false;
            for (int i = 0; i < notificationHandler.m_AssociatedCategories.Length; i++) {
                isHandlerForCategory = isHandlerForCategory || (notificationHandler.m_AssociatedCategories[i] == category);
            }

            if (isHandlerForCategory == false) {
                continue;
            }

            // After the ID changes, every category of the handler is pushed again so that its
            // counts are recomputed against the new ID.
            notificationHandler.m_AssociatedID = associatedID;

            if (NotificationManager.Get() != null) {
                foreach (NotificationManager.NotificationCategory ctgry in notificationHandler.m_AssociatedCategories) {
                    NotificationManager.Get().PushNotificationUpdate(ctgry);
                }
            }
        }
    }

    /// <summary>
    /// Same as the overload above, but without the category filter: every ID-based handler under
    /// the object is retargeted.
    /// </summary>
    public static void SetAssociatedID(GameObject gameObject, int associatedID) {

        NotificationHandler[] notificationHandlers = gameObject.GetComponentsInChildren<NotificationHandler>(true);
        foreach (NotificationHandler notificationHandler in notificationHandlers) {

            if (notificationHandler.m_IDBasedHandler == false) {
                continue;
            }

            notificationHandler.m_AssociatedID = associatedID;

            if (NotificationManager.Get() != null) {
                foreach (NotificationManager.NotificationCategory ctgry in notificationHandler.m_AssociatedCategories) {
                    NotificationManager.Get().PushNotificationUpdate(ctgry);
                }
            }
        }
    }

    public int GetAssociatedID() {
        return m_AssociatedID;
    }

    public NotificationManager.NotificationCategory[] GetAssociatedCategories() {
        return m_AssociatedCategories;
    }

    /// <summary>
    /// An ID-based handler removes only its own record in each category, while any other handler
    /// empties every New list for its categories.
    /// </summary>
    public void ButtonClearNewNotifications() {

        if (NotificationManager.Get() == null) {
            return;
        }

        if (m_IDBasedHandler && m_AssociatedID < 0) {
            Debug.LogError("NotificationHandler.ClearNewNotification: Failed to clear new notification because no associated id has been set.", this);
            return;
        }

        if (m_AssociatedCategories.Length <= 0) {
            Debug.LogError("NotificationHandler.ClearNewNotification: Failed to clear new notification because no associated categories have been set.", this);
            return;
        }

        if (m_IDBasedHandler) {
            foreach (NotificationManager.NotificationCategory category in m_AssociatedCategories) {
                NotificationManager.Get().ClearNotification(m_AssociatedID, NotificationManager.NotificationType.New, category);
            }
        }
        else {
            foreach (NotificationManager.NotificationCategory category in m_AssociatedCategories) {
                NotificationManager.Get().ClearNotifications(NotificationManager.NotificationType.New, category);
            }
        }
    }

    /// <summary>
    /// Example: ID-based handler with ID 7 and list [(id 7, qty 2), (id 9, qty 1)] stores 2; a
    /// handler that is not ID-based stores 3.
    /// </summary>
    public void UpdateNotifications(int notificationTypeIndex, int notificationCategoryIndex, List<NotificationManager.Notification> activeNotifications) {

        foreach (NotificationManager.NotificationType type in m_IgnoredTypes) {
            if (notificationTypeIndex == (int)type) {
                return;
            }
        }
        
        int notificationCount = 0;

        foreach (NotificationManager.Notification notification in activeNotifications) {
            if (m_IDBasedHandler == false || m_AssociatedID == notification.m_AssociatedID) {
                notificationCount += notification.m_Quantity;
            }
        }

        m_NotificationCounts[notificationTypeIndex, notificationCategoryIndex] = notificationCount;

        DisplayNotifications();
    }

    /// <summary>
    /// Sums one type row across all categories, so a handler covering Mail and Key shows their
    /// combined total.
    /// </summary>
    private int GetNotificationCount(int typeIndex) {

        int count = 0;
        for (int i = 0; i < m_NotificationCounts.GetLength(1); i++) {
            count += m_NotificationCounts[typeIndex, i];
        }

        return count;
    }

    /// <summary>
    /// New takes priority. With New 0 and ActionAvailable 2, the action badge shows "2"; with New
    /// 1, the action badge is hidden unless there is no New object.
    /// </summary>
    private void DisplayNotifications() {

        int newNotificationCount = GetNotificationCount((int)NotificationManager.NotificationType.New);
        int actionAvailableNotificationCount = GetNotificationCount((int)NotificationManager.NotificationType.ActionAvailable);

        if (m_NewNotification != null) {
            m_NewNotification.SetActive(newNotificationCount > 0);
            if (m_CustomNewNotification == null) {
                // Only prefab instances get their label text set, because custom badges are used
                // only for showing and hiding.
                m_NewNotification.GetComponentInChildren<Text>(true).text = newNotificationCount.ToString();
            }
        }

        if (m_ActionAvailableNotification != null) {
            m_ActionAvailableNotification.SetActive(actionAvailableNotificationCount > 0 && (newNotificationCount <= 0 || m_NewNotification == null));
            if (m_CustomActionAvailableNotification == null) {
                m_ActionAvailableNotification.GetComponentInChildren<Text>(true).text = actionAvailableNotificationCount.ToString();
            }
        }
    }

    /// <summary>
    /// Custom badges start hidden so they stay off until the first count arrives.
    /// </summary>
    private void Awake() {

        if (m_CustomNewNotification != null) {
            m_CustomNewNotification.SetActive(false);
        }
        if (m_CustomActionAvailableNotification != null) {
            m_CustomActionAvailableNotification.SetActive(false);
        }
    }

    private void Start() {

        // Table size comes from the number of enum values; indexing by cast value depends on both
        // enums being numbered 0 to n-1 without gaps.
        int nTypes = System.Enum.GetValues(typeof(NotificationManager.NotificationType)).Length; 
        int nCtgrys = System.Enum.GetValues(typeof(NotificationManager.NotificationCategory)).Length;

        m_NotificationCounts = new int[nTypes, nCtgrys];
        for (int i = 0; i < nTypes; i++) {
            for (int j = 0; j < nCtgrys; j++) {
                m_NotificationCounts[i, j] = 0;
            }
        }

        // If exactly one custom object is set, the other badge field becomes null and
        // DisplayNotifications skips it.
        if (m_CustomNewNotification == null && m_CustomActionAvailableNotification == null) {
            m_NewNotification = Instantiate(NotificationManager.Get().m_NewNotificationPrefab);
            m_NewNotification.transform.SetParent(transform, false);
            m_NewNotification.SetActive(false);

            m_ActionAvailableNotification = Instantiate(NotificationManager.Get().m_ActionAvailableNotificationPrefab);
            m_ActionAvailableNotification.transform.SetParent(transform, false);
            m_ActionAvailableNotification.SetActive(false);
        }
        else {
            m_NewNotification = m_CustomNewNotification;
            m_ActionAvailableNotification = m_CustomActionAvailableNotification;
        }
        

        // Requires the manager to exist by Start; checking in pushes the current lists, so the
        // badges show existing notifications at once.
        NotificationManager.Get().NotificationHandlerCheckIn(this);
    }

    /// <summary>
    /// The manager may already have been destroyed and have cleared its singleton, hence the null
    /// check.
    /// </summary>
    private void OnDestroy() {
        if (NotificationManager.Get() != null) {
            NotificationManager.Get().NotificationHandlerCheckOut(this);
        }
    }
}
