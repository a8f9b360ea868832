/*
 * Spawns a Spine smoke animation as a child of this object once the "UI_PetUpgrade" prefab loads
 * asynchronously. It also removes that animation on request. Both methods share the public
 * smokeSkeletonGraphic field, which holds the most recently spawned graphic.
 */
using Spine.Unity;
using UnityEngine;

public class PetEquip : MonoBehaviour
{
    public void playSmoke()
    {
        Singleton<ABM>.Instance.GetPrefabAsync("UI_PetUpgrade", x =>
        {
            var smoke = Object.Instantiate<GameObject>(x);
            // The object stays inactive while it is parented and posed, so it is never shown in
            // its default pose.
            smoke.SetActive(false);
            smoke.transform.SetParent(transform);
            smoke.transform.SetAsFirstSibling();
            smoke.transform.localScale = Vector3.one * 5;
            smoke.transform.localPosition = new Vector3(-15, 30, 0);
            smoke.transform.rotation = Quaternion.identity;
            smokeSkeletonGraphic = smoke.GetComponentInChildren<SkeletonGraphic>();
            smokeSkeletonGraphic.AnimationState.SetAnimation(0, "Smoke", false);
            // Update(0) applies the first frame of "Smoke" before the object is activated.
            smokeSkeletonGraphic.Update(0);
            smoke.SetActive(true);
        }, null, null);
    }

    public void removeSmoke()
    {
        // The field is cleared afterwards, so a second call does nothing.
        if (smokeSkeletonGraphic != null)
        {
            Destroy(smokeSkeletonGraphic.gameObject);
            smokeSkeletonGraphic = null;
        }
    }

    public SkeletonGraphic smokeSkeletonGraphic;
}
