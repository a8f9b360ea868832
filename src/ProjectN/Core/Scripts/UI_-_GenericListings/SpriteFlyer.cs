/*
 * Spawns UI icons (hero pieces, currency, stamina and quick-loot icons) that tween with DOTween
 * toward a target RectTransform and destroy themselves when they arrive. Each Create method builds
 * quantity items through the listItem factories and hands each one to ProcessNewSpawnedObect,
 * which parents and centers it and starts the animation chosen by FlyerAnimType. With none, items
 * are placed but get no tween and are not destroyed here.
 */
using DG.Tweening;
using System;
using UnityEngine;

public class SpriteFlyer : MonoBehaviour
{
    public enum FlyerAnimType{none,
        BurstAndFlyToPoint, //the flyer starts expanding from start point then shrinks until reaching the end point
        HeroPieceBuyAnim
    };


    public static void CreateFlyingHeroPiece(FlyerAnimType flyAnim, Transform aParent, RectTransform rtTargetPoint, int quantity, GSCharacter c)
    {
        for(int i = 0; i < quantity; i++)
        {
            // Each of the quantity copies is built with the full quantity passed to the factory.
            ListItem actuallyHeroPiece = listItem_HeroPiece.Instantiate(c, quantity);
            RectTransform rt = actuallyHeroPiece.GetComponent<RectTransform>();
            ProcessNewSpawnedObect(rt, flyAnim, aParent, rtTargetPoint);
        }
    }

    public static void CreateFlyingCurrencySprite(FlyerAnimType flyAnim, Transform aParent, RectTransform rtTargetPoint, int quantity, int currencyType)
    {
        // Random.Range with ints excludes the maximum, so this is 0–4; for currency type 2 the
        // item at that index is built with currency id 42 instead, and no item is swapped when
        // quantity is not above the index.
        int buggedItem = UnityEngine.Random.Range(0,5);
        for (int i = 0; i < quantity; i++)
        {
            ListItem gsItem;

            if(currencyType == 2 && i==buggedItem)
            {
                gsItem = listItem_GenericItem.InstantiateAsCurrency(42, 1);
            }
            else
            {
                gsItem = listItem_GenericItem.InstantiateAsCurrency(currencyType, 1);
            }

            var rt = gsItem.GetComponent<RectTransform>();
            ProcessNewSpawnedObect(rt, flyAnim, aParent, rtTargetPoint);
        }
    }

    public static void CreateStaminaFlyingSprite(FlyerAnimType flyAnim, Transform aParent, RectTransform rtTargetPoint, int quantity)
    {
        for (int i = 0; i < quantity; i++)
        {
            ListItem gsItem = listItem_GenericItem.InstantiateWithSprite(ResourcePaths.PATH_STAMINA_ICONS + "Ico_Energy");

            var rt = gsItem.GetComponent<RectTransform>();
            ProcessNewSpawnedObect(rt, flyAnim, aParent, rtTargetPoint);
        }
    }

    public static void CreateQuickLootStaminaFlyingSprite(FlyerAnimType flyAnim, Transform aParent, RectTransform rtTargetPoint, int quantity)
    {
        for (int i = 0; i < quantity; i++)
        {
            ListItem gsItem = listItem_GenericItem.InstantiateWithSprite(ResourcePaths.PATH_QUICKLOOT_ICON, false, false, true);

            var rt = gsItem.GetComponent<RectTransform>();
            ProcessNewSpawnedObect(rt, flyAnim, aParent, rtTargetPoint);
        }
    }

    static void ProcessNewSpawnedObect(RectTransform rt, FlyerAnimType flyAnim, Transform aParent, RectTransform rtTargetPoint)
    {
        GameObject goSprite = rt.gameObject;
        goSprite.name = "flyingSprite";
        // SetParent keeps the world position, then zeroing localPosition puts the item on the
        // parent's origin.
        goSprite.transform.SetParent(aParent);
        goSprite.transform.localPosition = Vector3.zero;
        goSprite.transform.localScale = new Vector3(0.8f,0.8f,1f);
        rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.anchorMin = new Vector2(0.5f, 0.5f);
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.anchoredPosition = new Vector2(0, 0);

        switch(flyAnim)
        {
            case FlyerAnimType.BurstAndFlyToPoint:
                BurstAndFlyToPoint_NonEnumTest(rt, rtTargetPoint);
            break;
            case FlyerAnimType.HeroPieceBuyAnim: HeroPieceBuyAnim(rt, rtTargetPoint);  break;
        }
    }


    /// <summary>
    /// Bursts to a random offset near the spawn point, then flies to the target while shrinking to
    /// half size and is destroyed when the shrink ends. The int Range(-2, 2) gives −2 to 1 on x, y
    /// is a float within ±1.5, and the burst lasts 0.35–0.59 s.
    /// </summary>
    static void BurstAndFlyToPoint_NonEnumTest(RectTransform rt, RectTransform rtTarget)
    {
        float randomRange = UnityEngine.Random.Range(-2,2);
        float randomRangeY = UnityEngine.Random.Range(-1.5f,1.5f);
        Vector3 targetPosition = new Vector3(rt.transform.position.x + randomRange, rt.transform.position.y+randomRangeY, rt.transform.position.z);

        float burstDuration = UnityEngine.Random.Range(35,60)/100f;
        Tween tween = rt.DOMove(targetPosition,burstDuration).SetEase(Ease.Linear).OnComplete(
            ()=> {
                // The int range is 10–49, so the flight takes 0.10–0.49 s; the target position is
                // read only now, when the burst ends.
                float flyDuration = UnityEngine.Random.Range(10,50)/100f;
                Tween tween2 = rt.DOMove(rtTarget.transform.position, flyDuration).SetEase(Ease.InExpo);
                rt.DOScale(new Vector3(.5f,.5f,1f), flyDuration).OnComplete(()=>
                {
                    SequenceOver(rt);
                });
            }
        );
    }

    static void HeroPieceBuyAnim(RectTransform rt, RectTransform rtTarget)
    {
        // Flips half a turn on Y while growing to 1.4 over 0.4 s; the move to its own position
        // below serves as that 0.4 s wait before the flight.
        rt.DORotate(new Vector3(0,180f,0),.4f);
        rt.DOScale(new Vector3(1.4f,1.4f,1.4f),.4f);

        Tween tween = rt.DOMove(rt.transform.position,.4f).SetEase(Ease.Linear).OnComplete(
            ()=> {
                float flyDuration = UnityEngine.Random.Range(10,50)/100f;
                Tween tween2 = rt.DOMove(rtTarget.transform.position, flyDuration).SetEase(Ease.InExpo);
                rt.DOScale(new Vector3(.5f,.5f,1f), flyDuration).OnComplete(()=>
                {
                    SequenceOver(rt);
                });
            }
        );
    }


    static void SequenceOver(RectTransform aTrans)
    {
        Destroy( aTrans.gameObject );
    }
}
