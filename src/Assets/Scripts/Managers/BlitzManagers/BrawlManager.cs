/*
 * Caches the current brawl and the list of ended brawls fetched from the server. It refetches at
 * most once per cache window of brawlCacheDuration DB-time seconds, unless the caller forces it.
 * Callers queue callbacks on one shared delegate, so every request made during a fetch receives
 * the same result when it arrives.
 */
using System.Collections.Generic;
using System;


public class BrawlManager : Singleton<BrawlManager> {
    long brawlCacheDuration = 60;
    long brawlCacheExpireTime = 0;
    Brawl brawl;
    List<Brawl> endedBrawls;
    bool updatingBrawl;
    Action<Brawl> onComplete;

    public void GetBrawl(Action<Brawl> onComplete = null, bool forced = false) {
        this.onComplete += onComplete;
        if (updatingBrawl) {
            return;
        }
        // Example: a fetch at DB time 1000 with a duration of 60 reuses the cache until 1060. A
        // null response leaves the expiry unchanged, so the next call retries.
        if (brawl == null || DBTimeHelper.GetCurrentDBTimestamp() > brawlCacheExpireTime || forced) {
            updatingBrawl = true;
            ServerManager.Instance.SendMSG_pvpGetBrawl(delegate (ServerObjects.ServerObj_Response resp) {
                if (resp != null && resp.endedBrawls != null) {
                    endedBrawls = resp.endedBrawls;
                }
                if (resp != null && resp.brawl != null) {
                    brawl = resp.brawl;
                }
                if (resp != null) {
                    brawlCacheExpireTime = DBTimeHelper.GetCurrentDBTimestamp() + brawlCacheDuration;
                }
                updatingBrawl = false;
                if (this.onComplete != null) {
                    this.onComplete(brawl);
                    this.onComplete = null;
                }
            });
        }
        else {
            if (this.onComplete != null) {
                this.onComplete(brawl);
                this.onComplete = null;
            }
        }
    }

    public List<Brawl> GetEndedBrawls() {
        return endedBrawls;
    }

    public void ClearEndedBrawls() {
        endedBrawls = null;
    }
}
