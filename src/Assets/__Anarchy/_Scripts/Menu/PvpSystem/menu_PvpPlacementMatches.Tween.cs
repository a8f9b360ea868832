using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public partial class menu_PvpPlacementMatches
{
    // A newly won placement trophy pops in.
    private void TweenTrophy(Image checkmark)
    {
        checkmark.transform.localScale = Vector3.zero;
        checkmark.transform.DOScale(1f, 0.3f).SetEase(Ease.OutBack);
    }
}
