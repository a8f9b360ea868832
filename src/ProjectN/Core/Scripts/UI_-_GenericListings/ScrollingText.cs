/*
 * Floating text that rises with decelerating speed, fades out and destroys itself once its
 * lifetime passes. SpawnText loads the "UI/ScrollingText" prefab from Resources, parents it under
 * the object named "Canvas", fills it through Setup and centers it there.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollingText : MonoBehaviour {

    public Text m_text;
    private float m_timePassed = 0;
    private float m_textAlpha = 1;
    private float m_acceleration = -0.7f;
    /// <summary>
    /// Speed starts at 2 units per second and loses 0.7 per second, so it turns negative after
    /// about 2.86 s and the text sinks if it lives that long.
    /// </summary>
    private float m_speed = 2;
	private float lifeTime = 1;

    public static ScrollingText SpawnText( string txt, Color c, int txtSize, float lifeTime ) {
        GameObject newTextGO = (GameObject)Instantiate(Resources.Load("UI/ScrollingText"));
        newTextGO.name = "Text_scrolling";
        newTextGO.transform.SetParent(GameObject.Find("Canvas").gameObject.transform);

        ScrollingText newText = newTextGO.GetComponent<ScrollingText>();
        newText.Setup(txt, c, txtSize, lifeTime );

        RectTransform m_transform = newTextGO.GetComponent<RectTransform>();
        if (m_transform != null) {
            m_transform.anchoredPosition = Vector2.zero;
            m_transform.localPosition = new Vector3(m_transform.localPosition.x, m_transform.localPosition.y, -3614);
            m_transform.anchorMin = new Vector2(0.5f, 0.5f);
            m_transform.anchorMax = new Vector2(0.5f, 0.5f);
            m_transform.pivot = new Vector2(0.5f, 0.5f);
            m_transform.localScale = new Vector3(1, 1, 1);
        }
        return newText;
    }

	public void Setup( string txt, Color c, int txtSize, float lifeTime ) {
        m_text.text = txt;
        m_text.color = c;
        m_text.fontSize = txtSize;
		this.lifeTime = lifeTime;
    }

    void Update () {

        transform.Translate(0, m_speed * Time.deltaTime, 0 );
        m_speed += m_acceleration * Time.deltaTime;
        // Alpha drops from 1 to 0 over 1.8 s whatever the lifetime, so a 1 s lifetime ends with
        // the text at about 0.44 alpha.
        m_textAlpha -= Time.deltaTime / 1.8f;

        if (m_textAlpha < 0)
            m_textAlpha = 0;

        m_text.color = new Color(m_text.color.r, m_text.color.g, m_text.color.b, m_textAlpha);

        m_timePassed += Time.deltaTime;
        if (m_timePassed > lifeTime) {
            Destroy(gameObject);
        }
    }
}
