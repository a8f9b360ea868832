using UnityEngine;

public class PlaySFX : MonoBehaviour
{
    public string audioEvent = string.Empty;
    // Start is called before the first frame update
    void Start()
    {
        // Leave audioEvent empty to play nothing. The sound plays once, on Start.
        if (audioEvent != string.Empty)
        {
            AudioManager.Instance.PlaySoundAndForget(audioEvent, false);
        }
    }
}
