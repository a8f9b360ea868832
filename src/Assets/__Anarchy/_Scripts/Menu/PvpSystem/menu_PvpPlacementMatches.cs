using UnityEngine;
using UnityEngine.UI;

public partial class menu_PvpPlacementMatches : MonoBehaviour
{
    [SerializeField] private Image[] Checkmarks;
    
    // The progress to show will allow us to skip past the current one
    public void Setup(int progress, int lastShowProgress)
    {
        for (var i = 0; i < Checkmarks.Length; i++)
        {
            Checkmarks[i].gameObject.SetActive(progress - 1 >= i);
            if (i >= lastShowProgress)
            {
                TweenTrophy(Checkmarks[i]);
            }
        }
    }
}
