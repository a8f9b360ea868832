/*
 * Uses the same snapshot-and-regenerate model as quick-loot stamina, applied to PVE stamina with
 * its own regeneration property and the level's maxStamPVE cap. GetStamina is the single source of
 * the current value. UpdateStamina replaces the snapshot, and the timing methods derive from it.
 */
using ServerObjects;
using UnityEngine;

public class StaminaManager : Singleton<StaminaManager> {
        private float stamina;
        private long staminaTimestamp;
        private bool errorShown = false;

        public delegate void staminaUpdated(float before,float after,string source);
        
        public static event staminaUpdated OnStaminaUpdate;

        public void UpdateStamina(float stamina, long staminaTimestamp,string source) {
            if (this.staminaTimestamp != 0 && OnStaminaUpdate != null) {
                OnStaminaUpdate(GetStamina(), stamina, source);
            }
            this.stamina = stamina;
            this.staminaTimestamp = staminaTimestamp;
        }
        
        public float GetStamina() {
            if (stamina > GetStaminaMax()) {
                return stamina; // don't auto regen when over max
            }
            long currentDBTimestamp = DBTimeHelper.GetCurrentDBTimestamp();
            long timeDiff = currentDBTimestamp - staminaTimestamp;
            // A DB clock behind the snapshot counts as zero elapsed seconds. The error is logged
            // once per instance, and only when the gap exceeds ten seconds.
            if (timeDiff < 0) {
                if (timeDiff < -10 && !errorShown) { // give ten seconds leeway
                    Debug.LogError("Current DB timestamp thinks it's before the latest stamina timestamp.  This should not be able to happen.\nCurrent DB timestamp: " + 
                        currentDBTimestamp + "  stamina timestamp: " + staminaTimestamp + "\nignoring negative seconds.");
                    errorShown = true;
                }
                timeDiff = 0;
            }
            float relativeValue = stamina + timeDiff * GSProperties.ByIdAsFloat("stamina regeneration per second");
            return Mathf.Min(relativeValue, GetStaminaMax());
        }

        public int GetStaminaMax() {
            int level = BlitzHelper.currentUser != null ? BlitzHelper.currentUser.GetLevel() : 1;
            return DB.AccountLevelDB.GetAccountLevelData(level).maxStamPVE;
        }

        public float GetSecondsUntilFullStam() {
            // Divides the missing amount by the per-second rate. For example, max 30, current 24
            // and rate 0.05 give 6 / 0.05 = 120 s.
            float staminaLeft = GetStaminaMax() - GetStamina();
            return (staminaLeft / GSProperties.ByIdAsFloat("stamina regeneration per second"));
        }

        public float GetSecondsUntilStamIncrease() {
            // One point takes 1/rate seconds. The fractional part of current stamina is the share
            // of that interval already elapsed.
            float timeUntilIncrease = 1.0f / GSProperties.ByIdAsFloat("stamina regeneration per second");
            float currentStam = GetStamina();
            float partialStamina = currentStam - Mathf.Floor(currentStam);
            return timeUntilIncrease - (timeUntilIncrease * partialStamina);
        }
}
