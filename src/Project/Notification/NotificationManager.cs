/*
 * Keeps the live notifications in a grid of lists indexed by type and category, with a list of
 * registered handlers for each category. The static Notify and Unnotify go through the live
 * instance when there is one; otherwise they edit the PlayerPrefs string directly, and only for
 * New notifications. Each change is merged or removed by CatalogueNotification or
 * ClearNotification(s) and then sent to the handlers of that category through
 * PushNotificationUpdate. Only New notifications are persisted, as comma-separated "id quantity
 * type category" records that Awake reads back after it allocates the grid.
 * UpdateUpgradeNotifications rebuilds action-available, key and pvp entries from the current user
 * state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NotificationManager : MonoBehaviour {

    /// <summary>
    /// Identity is associated ID, type and category; quantity is left out, so a repeated
    /// notification merges into the existing entry instead of being added again.
    /// </summary>
    public class Notification : IEquatable<Notification> {

        public static readonly int DEFAULT_ASSOCIATED_ID = -1;
        public static readonly int DEFAULT_QUANTITY = 1;

        internal static readonly char ATTRIBUTE_SEPERATOR = ' ';

        public NotificationManager.NotificationType m_Type;
        public NotificationManager.NotificationCategory m_Category;

        public int m_AssociatedID = DEFAULT_ASSOCIATED_ID;
        public int m_Quantity = DEFAULT_QUANTITY;

        public Notification(int associatedID, int quantity, NotificationManager.NotificationType notificationType, NotificationManager.NotificationCategory notificationCategory) {
            m_AssociatedID = associatedID;
            m_Quantity = quantity;
            m_Type = notificationType;
            m_Category = notificationCategory;
        }

        public Notification(int associatedID, int quantity, int notificationTypeIndex, int notificationCategoryIndex) {
            m_AssociatedID = associatedID;
            m_Quantity = quantity;
            m_Type = (NotificationManager.NotificationType) notificationTypeIndex;
            m_Category = (NotificationManager.NotificationCategory) notificationCategoryIndex;
        }

        /// <summary>
        /// Example: (id 5, qty 3, New, Mail) equals (id 5, qty 1, New, Mail). List Contains,
        /// IndexOf and Remove use this through IEquatable.
        /// </summary>
        public bool Equals(Notification other) {

            if (other == null) {
                return false;
            }

            return (m_AssociatedID == other.m_AssociatedID && m_Type == other.m_Type && m_Category == other.m_Category);
        }

        public override string ToString() {

            // Placeholder {0} is the separator, so id 12, qty 2, New, Key becomes "12 2 1 2"; the
            // readers below expect exactly four space-separated fields.
            return string.Format("{1}{0}{2}{0}{3}{0}{4}", ATTRIBUTE_SEPERATOR, m_AssociatedID, m_Quantity, (int) m_Type, (int) m_Category);
        }
    }

    public enum NotificationType {
        None = 0,
        New = 1,
        ActionAvailable = 2
    }

    public enum NotificationCategory {
        None = 0,
        Mail = 1,
        Key = 2,
        Pet = 3,
        Hero = 4,
        RankUp = 5,
        Awaken = 6,
        Potion = 7,
        DailyGoal = 8,
        Pvp = 9
    }

    public GameObject m_NewNotificationPrefab;
    public GameObject m_ActionAvailableNotificationPrefab;


    private static NotificationManager s_Singleton;
    private static readonly string NOTIFICATION_STORAGE_KEY = "ActiveNotifications";
    private static readonly char NOTIFICATION_SEPERATOR = ',';


    /// <summary>
    /// Created in Awake with one list per type/category pair; OnDestroy sets it to null.
    /// </summary>
    private List<Notification>[,] m_ActiveNotifications = new List<Notification>[0,0];
    private List<NotificationHandler>[] m_ActiveNotificationHandlers = new List<NotificationHandler>[0];

    /// <summary>
    /// Returns the most recently awakened instance, or null before Awake or after OnDestroy.
    /// </summary>
    public static NotificationManager Get() {
        return s_Singleton;
    }

    public static void Notify(int associatedID, NotificationType notificationType, NotificationCategory notificationCategory) {
        // Quantity 0 means a new entry is raised to 1 by CatalogueNotification, while an existing
        // entry is left unchanged, so repeating the call does not increase the count.
        Notify(associatedID, 0, notificationType, notificationCategory);
    }

    public static void Notify(int associatedID, int quantity, NotificationType notificationType, NotificationCategory notificationCategory) {
        // Users below level 3 get no notifications at all; Unnotify has no such check.
        if (BlitzHelper.currentUser.GetLevel() < 3) {
            return;
        }

        Notification notification = new Notification(associatedID, quantity, notificationType, notificationCategory);

        if (s_Singleton != null) {
            s_Singleton.AddNotification(notification);
        }
        else if (notification.m_Type == NotificationType.New) {
            AppendNotificationToPrefs(notification);
        }
    }

    public static void Unnotify(int associatedID, NotificationType notificationType, NotificationCategory notificationCategory) {

        if (s_Singleton != null) {
            s_Singleton.ClearNotification(associatedID, notificationType, notificationCategory);
        }
        else if (notificationType == NotificationType.New) {
            RemoveNotificationFromPrefs(new Notification(associatedID, 0, notificationType, notificationCategory));
        }
    }

    /// <summary>
    /// Each pass first adds or clears every character and pet entry with writeToPrefs false, then
    /// writes once inside the brawl callback.
    /// </summary>
    public static void UpdateUpgradeNotifications() {
        if (s_Singleton == null) {
            return;
        }

        if (BlitzHelper.currentUser.GetLevel() < 3) {
            return;
        }        

        foreach (Character character in BlitzHelper.currentUser.units.Values) {

            if (character.canAwaken) {
                // Quantity 0 keeps an existing Awaken entry at its current count instead of adding
                // to it on every refresh.
                Notification notification = new Notification(character.unitID, 0, NotificationType.ActionAvailable, NotificationCategory.Awaken);
                s_Singleton.AddNotification(notification, false);
            }
            else {
                s_Singleton.ClearNotification(character.unitID, NotificationType.ActionAvailable, NotificationCategory.Awaken, false);
            }

            if (character.canRankUp) {
                Notification notification = new Notification(character.unitID, 0, NotificationType.ActionAvailable, NotificationCategory.RankUp);
                s_Singleton.AddNotification(notification, false);
            }
            else {
                s_Singleton.ClearNotification(character.unitID, NotificationType.ActionAvailable, NotificationCategory.RankUp, false);
            }
        }

        foreach (Pet pet in BlitzHelper.currentUser.pets.Values) {
            if (pet.canUpgrade) {
                Notification notification = new Notification(pet.petID, 0, NotificationType.ActionAvailable, NotificationCategory.Pet);
                s_Singleton.AddNotification(notification, false);
            }
            else {
                s_Singleton.ClearNotification(pet.petID, NotificationType.ActionAvailable, NotificationCategory.Pet, false);
            }
        }

        // Key notifications are cleared before being re-added so the count matches current stock
        // instead of building up across calls.
        s_Singleton.ClearNotifications(NotificationType.New, NotificationCategory.Key);

        int totalKeyStock = BlitzHelper.currentUser.GetItemCategoryCount(4);
        int timeTillNextFreeKey = ResetTimerManager.TimeTillNextReset(ResetTimerManager.ResetType.freeSummon);

        // Example: a stock of 2, a timer at or below 0 and no daily summon key gives 3, because
        // the pending free key is counted as well.
        if (timeTillNextFreeKey <= 0) {
            if (!BlitzHelper.currentUser.HasItems(new Dictionary<int, int>() { { ResetTimerManager.DAILY_SUMMON_KEY_ID, 1 } })) {
                totalKeyStock += 1;
            }
        }

        if (totalKeyStock > 0 && !IntroTutorialManager.isTutorial) {
            // All key stock goes into one entry with the default ID, so handlers see the stock as
            // its quantity.
            Notification notification = new Notification(Notification.DEFAULT_ASSOCIATED_ID, totalKeyStock, NotificationType.New, NotificationCategory.Key);
            s_Singleton.AddNotification(notification, false);
        }

        Singleton<BrawlManager>.Instance.GetBrawl((brawl) => {
            List<Brawl> ended = Singleton<BrawlManager>.Instance.GetEndedBrawls();

            if (ended != null && ended.Count > 0 && !IntroTutorialManager.isTutorial && BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("pvp")) {

                Brawl endedBrawl = ended[0];

                // The ended brawl's end value, cast to int, serves as the associated ID, so each
                // distinct ended brawl gives its own entry.
                Notification notification = new Notification((int) endedBrawl.end, 0, NotificationType.New, NotificationCategory.Pvp);
                s_Singleton.AddNotification(notification, false);
            }

            // Runs inside the callback, so the earlier additions made with writeToPrefs false are
            // persisted only after the brawl data has arrived.
            s_Singleton.WriteNotificationsToPrefs();
        }, false);
    }

    private static void AppendNotificationToPrefs(Notification notification) {

        string notificationString = PlayerPrefs.GetString(NOTIFICATION_STORAGE_KEY, string.Empty);
        // On an empty key the result starts with a separator, which gives an empty first piece
        // that both readers skip.
        PlayerPrefs.SetString(NOTIFICATION_STORAGE_KEY, notificationString + NOTIFICATION_SEPERATOR + notification.ToString());
    }

    private static void RemoveNotificationFromPrefs(Notification notification) {

        string notificationsString = PlayerPrefs.GetString(NOTIFICATION_STORAGE_KEY, string.Empty);
        if (string.IsNullOrEmpty(notificationsString)) {
            return;
        }

        string[] notifications = notificationsString.Split(NOTIFICATION_SEPERATOR);

        for (int i = 0; i < notifications.Length; i++) {

            if (string.IsNullOrEmpty(notifications[i])) {
                continue;
            }

            int associatedID, notificationTypeInt, notificationCategoryInt;

            string[] attributes = notifications[i].Split(Notification.ATTRIBUTE_SEPERATOR);
            // The quantity field is checked for count but not parsed, because Equals ignores
            // quantity.
            if (attributes.Length == 4 && int.TryParse(attributes[0], out associatedID) && int.TryParse(attributes[2], out notificationTypeInt) && int.TryParse(attributes[3], out notificationCategoryInt)) {

                Notification curNotification = new Notification(associatedID, 0, notificationTypeInt, notificationCategoryInt);

                if (curNotification.Equals(notification)) {
                    // Matches are blanked, not removed, and dropped in the rebuild below;
                    // unparsable pieces are kept as they were.
                    notifications[i] = string.Empty;
                }
            }
            else {
                Debug.LogError($"NotificationManager.ReadNotificationsFromPrefs: Cannot parse a notification from the notification string \"{notifications[i]}\".");
            }      
        }

        notificationsString = string.Empty;

        foreach (string result in notifications) {
            if (!string.IsNullOrEmpty(result)) {
                // The rebuilt string ends with a separator, which the readers skip as an empty
                // piece.
                notificationsString = notificationsString + result + NOTIFICATION_SEPERATOR;
            }
        }

        PlayerPrefs.SetString(NOTIFICATION_STORAGE_KEY, notificationsString);
    }

    /// <summary>
    /// After a category is registered, the lists for every type in it are pushed so the handler
    /// shows the current state at once.
    /// </summary>
    public void NotificationHandlerCheckIn(NotificationHandler notificationHandler) {
        NotificationManager.NotificationCategory[] notificationCategories = notificationHandler.GetAssociatedCategories();
        foreach (NotificationManager.NotificationCategory category in notificationCategories) {

            int ctgryIndex = (int) category;

            m_ActiveNotificationHandlers[ctgryIndex].Add(notificationHandler);

            for (int n = 0; n < m_ActiveNotifications.GetLength(0); n++) {
                notificationHandler.UpdateNotifications(n, ctgryIndex, m_ActiveNotifications[n, ctgryIndex]);
            }
        }
    }

    public void NotificationHandlerCheckOut(NotificationHandler notificationHandler) {
        NotificationManager.NotificationCategory[] notificationCategories = notificationHandler.GetAssociatedCategories();
        foreach (NotificationManager.NotificationCategory category in notificationCategories) {

            int ctgryIndex = (int) category;

            // If a category appears twice in the handler, it was added twice, and each pass here
            // removes one occurrence.
            if (m_ActiveNotificationHandlers[ctgryIndex].Contains(notificationHandler)) {
                m_ActiveNotificationHandlers[ctgryIndex].Remove(notificationHandler);
            }
        }
    }

    /// <summary>
    /// Merge first, then push, so handlers receive the updated list; a caller that passes false
    /// must write prefs itself later.
    /// </summary>
    public void AddNotification(Notification notification, bool writeToPrefs = true) {

        int typeIndex = (int) notification.m_Type;
        int ctgryIndex = (int) notification.m_Category;

        CatalogueNotification(typeIndex, ctgryIndex, notification);

        PushNotificationUpdate(typeIndex, ctgryIndex);

        if (writeToPrefs) {
            WriteNotificationsToPrefs();
        }
    }

    public void ClearNotification(int associatedID, NotificationManager.NotificationType notificationType, NotificationManager.NotificationCategory notificationCategory, bool writeToPrefs = true) {

        // A probe with quantity 0 is enough, since lookup by Equals uses only ID, type and
        // category.
        Notification notification = new Notification(associatedID, 0, notificationType, notificationCategory);

        int typeIndex = (int) notificationType;
        int ctgryIndex = (int) notificationCategory;

        // Handlers are pushed and prefs written only when something was actually removed.
        if (m_ActiveNotifications[typeIndex, ctgryIndex].Contains(notification)) {
            m_ActiveNotifications[typeIndex, ctgryIndex].Remove(notification);
            PushNotificationUpdate(typeIndex, ctgryIndex);

            if (writeToPrefs) {
                WriteNotificationsToPrefs();
            }
        }
    }

    public void ClearNotifications(NotificationManager.NotificationType notificationType, NotificationManager.NotificationCategory notificationCategory, bool writeToPrefs = true) {

        int typeIndex = (int) notificationType;
        int ctgryIndex = (int) notificationCategory;

        // An empty list causes neither a push nor a write.
        if (m_ActiveNotifications[typeIndex, ctgryIndex].Count > 0) {

            m_ActiveNotifications[typeIndex, ctgryIndex].Clear();
            PushNotificationUpdate(typeIndex, ctgryIndex);

            if (writeToPrefs) {
                WriteNotificationsToPrefs();
            }
        }
    }

    public void PushNotificationUpdate(NotificationManager.NotificationCategory notificationCategory) {

        // Pushes every type, None included, so a handler recomputes its whole column for that
        // category.
        foreach (NotificationType notificationType in Enum.GetValues(typeof(NotificationManager.NotificationType))) {
            PushNotificationUpdate((int) notificationType, (int) notificationCategory);
        }
    }

    public void PushNotificationUpdate(int notificationTypeIndex, int notificationCategoryIndex) {

        // Each handler receives the live list itself, not a copy, and only reads it to sum
        // quantities.
        foreach (NotificationHandler notificationHandler in m_ActiveNotificationHandlers[notificationCategoryIndex]) {
            notificationHandler.UpdateNotifications(notificationTypeIndex, notificationCategoryIndex, m_ActiveNotifications[notificationTypeIndex, notificationCategoryIndex]);
        }
    }

    private void CatalogueNotification(int notificationTypeIndex, int notificationCategoryIndex, Notification notification) {

        // An existing entry absorbs the new quantity: (id 3, qty 2) plus (id 3, qty 1) becomes qty
        // 3; a new entry is stored with at least 1.
        if (m_ActiveNotifications[notificationTypeIndex, notificationCategoryIndex].Contains(notification)) {
            int index = m_ActiveNotifications[notificationTypeIndex, notificationCategoryIndex].IndexOf(notification);
            m_ActiveNotifications[notificationTypeIndex, notificationCategoryIndex][index].m_Quantity = m_ActiveNotifications[notificationTypeIndex, notificationCategoryIndex][index].m_Quantity + notification.m_Quantity;
        }
        else {
            notification.m_Quantity = Mathf.Max(notification.m_Quantity, Notification.DEFAULT_QUANTITY);
            m_ActiveNotifications[notificationTypeIndex, notificationCategoryIndex].Add(notification);
        }    
    }

    private void WriteNotificationsToPrefs() {

        string notificationsToWrite = string.Empty;

        // Index 1 is NotificationType.New, so only New notifications are written, and the write
        // replaces the whole stored string.
        int firstNotificationType = 1;
        for (int i = 0; i < m_ActiveNotifications.GetLength(1); i++) {

            foreach (Notification notification in m_ActiveNotifications[firstNotificationType, i]) {
                notificationsToWrite = notificationsToWrite + notification.ToString() + NOTIFICATION_SEPERATOR;
            }
        }

        PlayerPrefs.SetString(NOTIFICATION_STORAGE_KEY, notificationsToWrite);
    }

    private void ReadNotificationsFromPrefs() {

        string notificationString = PlayerPrefs.GetString(NOTIFICATION_STORAGE_KEY, string.Empty);
        if (string.IsNullOrEmpty(notificationString)) {
            return;
        }

        string[] notifications = notificationString.Split(NOTIFICATION_SEPERATOR);

        foreach (string notificationString2 in notifications) {

            if (string.IsNullOrEmpty(notificationString2)) {
                continue;
            }

            int associatedID, quantity, notificationTypeInt, notificationCategoryInt;

            string[] attributes = notificationString2.Split(Notification.ATTRIBUTE_SEPERATOR);
            // The parsed ints are used directly as grid indices, so a stored type or category
            // outside the enum range would index past the grid.
            if (attributes.Length == 4 && int.TryParse(attributes[0], out associatedID) && int.TryParse(attributes[1], out quantity) && int.TryParse(attributes[2], out notificationTypeInt) && int.TryParse(attributes[3], out notificationCategoryInt)) {

                Notification notification = new Notification(associatedID, quantity, notificationTypeInt, notificationCategoryInt);
                CatalogueNotification(notificationTypeInt, notificationCategoryInt, notification);
            }
            else {
                Debug.LogError($"NotificationManager.ReadNotificationsFromPrefs: Cannot parse a notification from the notification string \"{notificationString2}\".");
            }         
        }

        // Only non-empty lists are pushed; handlers that check in later receive the full state
        // through NotificationHandlerCheckIn.
        for (int i = 0; i < m_ActiveNotifications.GetLength(0); i++) {
            for (int j = 0; j < m_ActiveNotifications.GetLength(1); j++) {
                if (m_ActiveNotifications[i, j].Count > 0) {
                    PushNotificationUpdate(i, j);
                }
            }
        }
    }

    private void Awake() {

        // A later instance's Awake replaces the singleton, so Get returns whichever manager awoke
        // last.
        s_Singleton = this;

        int nNotificationTypes = Enum.GetValues(typeof(NotificationManager.NotificationType)).Length;
        int nNotificationCategories = Enum.GetValues(typeof(NotificationManager.NotificationCategory)).Length;

        m_ActiveNotifications = new List<Notification>[nNotificationTypes, nNotificationCategories];
        m_ActiveNotificationHandlers = new List<NotificationHandler>[nNotificationCategories];

        for (int ctgry = 0; ctgry < nNotificationCategories; ctgry++) {

            for (int type = 0; type < nNotificationTypes; type++) {
                // Every slot gets a list so Contains, Count and foreach never meet null while the
                // manager is alive.
                m_ActiveNotifications[type, ctgry] = new List<Notification>();
            }

            m_ActiveNotificationHandlers[ctgry] = new List<NotificationHandler>();
        }

        // Reading after allocation is required, since CatalogueNotification writes into these
        // lists.
        ReadNotificationsFromPrefs();
    }

    private void OnDestroy() {
        s_Singleton = null;

        m_ActiveNotifications = null;
        m_ActiveNotificationHandlers = null;
    }
}
