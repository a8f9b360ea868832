/*
 * Tracks quick-loot stamina as a stored value plus the DB timestamp it was recorded at. The
 * current value is derived on demand by adding linear regeneration since then, capped at the
 * account level's maximum. The server supplies new snapshots through UpdateQuickLootStamina. The
 * timing helpers build on GetQuickLootStamina and the regeneration-per-second game property.
 */
using UnityEngine;

public class QuickLootStaminaManager : Singleton<QuickLootStaminaManager> {

        private float quickLootStamina;
        private long quickLootStaminaTimestamp;
        private bool errorShown = false;

        public delegate void quickLootStaminaUpdated(float before,float after,string source);
        
        public static event quickLootStaminaUpdated OnQuickLootStaminaUpdate;

        /// <summary>
        /// Listeners get the regenerated value of the old snapshot as before and the new raw value
        /// as after. No event fires on the first snapshot, while the stored timestamp is still 0.
        /// </summary>
        public void UpdateQuickLootStamina(float quickLootStamina, long quickLootStaminaTimestamp,string source) {
            if (this.quickLootStaminaTimestamp != 0 && OnQuickLootStaminaUpdate != null) {
                OnQuickLootStaminaUpdate(GetQuickLootStamina(), quickLootStamina, source);
            }
            this.quickLootStamina = quickLootStamina;
            this.quickLootStaminaTimestamp = quickLootStaminaTimestamp;
        }
        
        public float GetQuickLootStamina() {
        if (quickLootStamina > GetQuickLootStaminaMax()) {
                return quickLootStamina; // don't auto regen when over max
            }
            long currentDBTimestamp = DBTimeHelper.GetCurrentDBTimestamp();
            long timeDiff = currentDBTimestamp - quickLootStaminaTimestamp;
            if (timeDiff < 0) {
                if (timeDiff < -10 && !errorShown) { // give ten seconds leeway
                    Debug.LogError("Current DB timestamp thinks it's before the latest quickLootStamina timestamp.  This should not be able to happen.\nCurrent DB timestamp: " + 
                        currentDBTimestamp + "  quickLootStamina timestamp: " + quickLootStaminaTimestamp + "\nignoring negative seconds.");
                    errorShown = true;
                }
                timeDiff = 0;
            }
            // Example: stored 3 at timestamp 500, now 530, rate 0.1 per second gives 3 + 3 = 6,
            // which is then capped at the max.
            float relativeValue = quickLootStamina + timeDiff * GSProperties.ByIdAsFloat("quick loot stamina regeneration per second");
            return Mathf.Min(relativeValue, GetQuickLootStaminaMax());
        }

        public int GetQuickLootStaminaMax() {
            // Falls back to level 1 when no user is loaded.
            int level = BlitzHelper.currentUser != null ? BlitzHelper.currentUser.GetLevel() : 1;
            return DB.AccountLevelDB.GetAccountLevelData(level).maxStamQuickLoot;
        }

        public float GetSecondsUntilFullQuickLootStam() {
            float quickLootStamLeft = GetQuickLootStaminaMax() - GetQuickLootStamina();
            return (quickLootStamLeft / GSProperties.ByIdAsFloat("quick loot stamina regeneration per second"));
        }

        public float GetSecondsUntilQuickLootStamIncrease() {
            float quickLootRegen = GSProperties.ByIdAsFloat("quick loot stamina regeneration per second");
            float timeUntilIncrease;
            if (quickLootRegen == 0) {
                timeUntilIncrease = float.MaxValue;
            } else {
                timeUntilIncrease = 1.0f / quickLootRegen;
            }

            float currentStam = GetQuickLootStamina();
            // Example: regen 0.2 gives 5 s per point. A current value of 4.4 has fraction 0.4, so
            // 5 - 2 = 3 s remain.
            float partialQuickLootStamin = currentStam - Mathf.Floor(currentStam);

            return timeUntilIncrease - (timeUntilIncrease * partialQuickLootStamin);
        }
}
