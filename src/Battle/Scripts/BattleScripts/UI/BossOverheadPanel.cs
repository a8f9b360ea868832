using UnityEngine;

public class BossOverheadPanel : MonoBehaviour {
    /// <summary>
    /// Checked once at Start; a later change in screen size or orientation is not re-applied.
    /// </summary>
    private void Start() {
        float ratio = (float)Screen.width / (float)Screen.height;

        // A 4:3 screen gives 1.333 and falls under the cutoff; 16:9 gives 1.78 and keeps the
        // prefab width.
        if (ratio < 1.34f) { // This value is super specific hand tuned for the layoutelement. This is iPad-air specific
            UnityEngine.UI.LayoutElement le = GetComponent<UnityEngine.UI.LayoutElement>();
            le.preferredWidth = 521;
        }
    }
}
