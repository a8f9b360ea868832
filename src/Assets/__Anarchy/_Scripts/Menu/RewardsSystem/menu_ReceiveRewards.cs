/*
 * Plays a reward reveal for a list of item IDs. The static StartRewardSequence opens this menu
 * asynchronously, polls each frame until an instance exists, then runs that instance's
 * DoRewardSequence inside its own coroutine. The reveal shows each item icon with a zoom and then
 * a Spine "In" animation, and finally destroys the menu object. A null or empty list only yields
 * once.
 */
using Spine.Unity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DB;

public class menu_ReceiveRewards :GameMenu
{
    [SerializeField] private GameObject rewardClaimSection;
    [SerializeField] private SkeletonGraphic claimAnim;
    [SerializeField] private SpriteSwapper claimAvatar;
    [SerializeField] private ZoopAnimation claimAvatarZoop;

    public static IEnumerator StartRewardSequence(List<int> itemIDs)
    {
        if(itemIDs != null && itemIDs.Count > 0)
        {
            VillageManager.Instance.OpenMenuAsync<menu_ReceiveRewards>(VillageManager.MenuType.Menu_ReceiveRewards, null);
            menu_ReceiveRewards recRewardMenu = null;
            // Five seconds of frame time to find the menu; if it never appears, the rewards are
            // not shown.
            float maxWaitTime = 5.0f;
            while (recRewardMenu == null && maxWaitTime > 0)
            {
                maxWaitTime -= Time.deltaTime;
                recRewardMenu = FindObjectOfType<menu_ReceiveRewards>();
                yield return null;
            }
            if (recRewardMenu != null)
            {
                // Yielding the nested enumerator runs the whole reveal before this coroutine goes
                // on.
                yield return recRewardMenu.DoRewardSequence(itemIDs);
            }
        }
        yield return null;
    }

    private IEnumerator DoRewardSequence(List<int> rewardItemIDs)
    {
        rewardClaimSection.SetActive(true);

        int showRewardIndex = 0;
        while(showRewardIndex < rewardItemIDs.Count)
        {
            claimAvatar.gameObject.SetActive(true);
            claimAnim.gameObject.SetActive(false);
            claimAvatarZoop.gameObject.SetActive(true);

            Item item = ItemDB.GetItem(rewardItemIDs[showRewardIndex]);
            // With an empty img the avatar keeps its previous sprite, so the error below fires
            // only when no sprite is set at all.
            if(!string.IsNullOrEmpty(ItemDB.GetItem(rewardItemIDs[showRewardIndex]).img))
            {
                claimAvatar.SetSprite(ResourcePaths.PATH_ITEM_AND_CURRENCY + item.img);
            }
            if(claimAvatar.myImg.sprite == null)
            {
                Debug.LogError(string.Format("menu_ReceiveRewards.DoRewardSequence: Item with ID {0} has an invalid img {1}.", item.ID, item.img));
            }

            // The zoom starts from 0.3 scale each time.
            claimAvatarZoop.GetComponent<RectTransform>().localScale = new Vector3(0.3f, 0.3f, 1.0f);
            ZoopAnimation.StartZoop(claimAvatarZoop.gameObject, true);
            // Per item: 0.4 s zoom, 0.17 s into the claim animation, 0.3 s between items. Three
            // items take 3×0.57 + 2×0.3 + 0.6 = 2.91 s before the menu is destroyed.
            yield return new WaitForSeconds(0.4f);

            claimAnim.gameObject.SetActive(true);
            claimAnim.AnimationState.SetAnimation(0, "In", false);
            yield return new WaitForSeconds(0.17f);

            claimAvatarZoop.gameObject.SetActive(false);

            if (showRewardIndex + 1 < rewardItemIDs.Count)
            {
                yield return new WaitForSeconds(0.3f);
            }
            showRewardIndex++;
        }
        yield return new WaitForSeconds(0.6f);
        // Destroying the object closes the menu once the last reward has shown.
        Destroy(gameObject);

        yield return null;
    }
}
