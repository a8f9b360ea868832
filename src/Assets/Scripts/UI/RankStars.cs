/*
 * Shows a row of star slots as full, empty or hidden sprites for a rank value, and can return the
 * slot after the last full star.
 */
using UnityEngine;
using UnityEngine.UI;

public class RankStars : MonoBehaviour {
    public Sprite imgFullStar;
    public Sprite imgEmptyStar;

    [SerializeField]
    GameObject[] rankStars = new GameObject[]{};

    int m_StarQ = 0;

    /// <summary>
    /// Example with five slots, starQ 2 and maxStars 4: slots 0–1 are full, 2–3 empty and 4 hidden.
    /// Any negative maxStars, including the default, lets every slot show as empty.
    /// </summary>
    public void SetStars(int starQ, int maxStars = -10, bool hideTheRest = false) {
        m_StarQ = starQ;

        if(rankStars == null) {
            return;
        }

        if(maxStars < 0) {
            maxStars = rankStars.Length;
        }
        for(int i = 0; i < rankStars.Length; ++i) {
            if(i < starQ) {
                rankStars[i].SetActive(true);
                rankStars[i].GetComponent<Image>().sprite = imgFullStar;
            }else {
                // hideTheRest hides every slot past starQ, whatever maxStars is.
                if(hideTheRest) {
                    rankStars[i].SetActive(false);
                }else {
                    if(i < maxStars) {
                        rankStars[i].SetActive(true);
                        rankStars[i].GetComponent<Image>().sprite = imgEmptyStar;
                    }else {
                        rankStars[i].SetActive(false);
                    }
                }
            }
        }
    }

    public GameObject GetNextActiveStar() {
        // For example, m_StarQ 3 with five slots gives index 3, and 5 or more is clamped to the
        // last index, 4.
        int lastStar = m_StarQ - 1;
        int nextStar = Mathf.Min(rankStars.Length - 1, lastStar + 1);

        return rankStars[nextStar];
    }
}
