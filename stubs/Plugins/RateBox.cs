// Stand-in for the RateBox "rate this app" plugin (ZendaTra.RateBox): there is no app store here, so the
// prompt is only logged and nobody is sent to rate.
using UnityEngine;

namespace ZendaTra
{
    public class RateBox
    {
        public static RateBox Instance { get; } = new RateBox();

        public void Show(string title, string message, string rateButton, string laterButton)
        {
            Debug.Log("RateBox: " + title + " / " + message);
        }
    }
}
