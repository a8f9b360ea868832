/*
 * Plays a character rank-up scene: Setup clones the given model under this object, fires a white
 * UI flash, starts the rank-up sound and a coroutine, and shows the new star count. The coroutine
 * waits out the intro, or stops early while the left mouse button is held, then fills the popup
 * and chains two tweens: the star group slides back to its scene position, then the stats panel
 * slides in. When both finish, the popup's stats animation starts and Update jitters one UI
 * element for half a second. The village screen's input stays blocked while this object is
 * enabled.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class RankupCameraController : MonoBehaviour
{
    public float m_WaitForAnimTime = 5.1f;

    [SerializeField]
    private RectTransform m_MenuStats = null;

    [SerializeField]
    private subMenu_RankUpgrade m_RankupPopup = null;

    [SerializeField]
    private GameObject m_CamHolder = null;


    [SerializeField]
    private GameObject m_StarParent = null;

    [SerializeField]
    private RankStars m_Stars = null;

    [SerializeField]
    private Image m_WhiteFlash = null;

    public float m_WhiteFlashFadeTime = 0f;

    private Vector3 m_StarParentOrigPos = Vector3.zero;
    private Vector3 m_StarParentAnimPos = new Vector3(2.26f, 3.03f, -5.35f);

    private Character m_Char = null;

	private GameObject m_Go = null;

	[SerializeField]
	private GameObject[] m_3DStars = null;
    private GameObject m_TargetStarAnim = null;

    private float m_UIShakeVar1      = 0f;
    private float m_UIShakeVar2      = 0f;
    [SerializeField]
    private RectTransform m_UIShakeUIElement = null;
    private Vector2 m_UIShakeUIOrigAnchoredPosition = Vector2.zero;

    /// <summary>
    /// Must be called once right after spawning, since it fills m_Go and m_Char, which the
    /// coroutine reads later.
    /// </summary>
    public void Setup( GameObject aGo, Character c )
    {
        m_UIShakeUIOrigAnchoredPosition = m_UIShakeUIElement.anchoredPosition;

        m_Char = c;

        m_Go = GameObject.Instantiate( aGo ) as GameObject;
        // Parenting to this object and then zeroing local position puts the clone at the
        // controller's origin.
        m_Go.transform.parent = gameObject.transform;
        m_Go.transform.localPosition = Vector3.zero;
        m_Go.transform.localScale = new Vector3( 1f, 1f, 1f );
        m_Go.transform.localEulerAngles = new Vector3( 0f, 301f, 0f );

        // The character's mesh renderers can occasionally end up disabled, so force them on
        foreach( SkinnedMeshRenderer mr in m_Go.GetComponentsInChildren<SkinnedMeshRenderer>(true) )
        {
            mr.enabled = true;
        }

        StartCoroutine( AnimateStatsIn() );

        StartUIFlash();

        // Saved so the coroutine can tween the star group back here from m_StarParentAnimPos.
        m_StarParentOrigPos = m_StarParent.transform.localPosition;

        for ( int i = 0; i < m_3DStars.Length; i++ )
        {
            m_3DStars[ i ].SetActive( false );
        }

        if ( FindObjectOfType<VillageEffects>() != null )
        {
            Vector3 pos = m_Go.transform.position;
            FindObjectOfType<VillageEffects>().GetComponent<VillageEffects>().InstantiateEffect( VillageEffects.EffectType.FX_Magic_RankUp, new Vector3( pos.x, pos.y, pos.z ), default( Vector3 ), 18f );
        }
        // Shows the rank being reached, so a character at rank 2 gets 3 stars.
        m_Stars.SetStars( c.rank + 1, 6, false );
    }

    public void ButtonClose()
    {
        // Destroying an enabled object also runs OnDisable, which turns village input back on.
        StopAllCoroutines();
        Destroy( gameObject );
    }

    private void StartUIFlash()
    {
        m_WhiteFlash.gameObject.SetActive( true );
        m_WhiteFlash.color = new Color( 1f, 1f, 1f, 1f );
        // Fades only alpha to zero. The image stays active afterwards.
        m_WhiteFlash.DOColor( new Color( 1f, 1f, 1f, 0f ), m_WhiteFlashFadeTime );
    }
    private void StartUIShake()
    {
        Singleton<AudioManager>.Instance.PlaySoundAndForget( "ui_character_rankup_rumble" );

        // The first value is the time left to shake and the second is the time since the shake
        // began; Update counts them.
        m_UIShakeVar1 = 0.5f;
        m_UIShakeVar2 = 0f;
    }

    private IEnumerator AnimateStatsIn()
    {
        float startTime = Time.time;

        DarkTonic.MasterAudio.PlaySoundResult soundResult = Singleton<AudioManager>.Instance.PlaySound( "ui_character_rankup" );

        // Polls every frame for up to m_WaitForAnimTime seconds (5.1 by default). Holding the left
        // button ends the wait early and fades the rank-up sound over 2 seconds.
        while ( ( Time.time - startTime ) < m_WaitForAnimTime )
        {
            if ( Input.GetMouseButton( 0 ) )
            {
                if ( soundResult.ActingVariation != null )
                    soundResult.ActingVariation.FadeOutNow( 2f ); // Stop this sound, it'll have to wait. Generally can't use 'StopAllSounds' without affecting anything playing that is important...
                break;
            }
            yield return null;
        }

        Animator anim = m_Go.GetComponentInChildren<Animator>();
        if ( anim != null )
            anim.SetBool( BattleChar.ANIMATOR_TRIGGER_GETBUFF, true );
        m_RankupPopup.Setup( m_Char );

        m_StarParent.transform.localPosition = m_StarParentAnimPos;
        // Steps run one after another: 1.97 s for the stars, then 0.65 s for the panel, so stats
        // begin about 2.62 s after the wait ends.
        m_StarParent.transform.DOLocalMove( m_StarParentOrigPos, 1.97f ).OnComplete( () =>
         {
             m_MenuStats.DOAnchorPos( new Vector2( -97f, -80f ), 0.65f ).OnComplete( () =>
             {
                 StatsPopinFinish();
             });
         });

        yield return null;
    }

    private void StatsPopinFinish()
    {
        StartUIShake();

        m_RankupPopup.StartStatsAnim();
    }

    private void OnEnable()
    {
        // Disable whole game screen input, done via game screen cause it'll get reset on screen transition
        if ( VillageManager.Instance.m_villageMain.GetComponentInParent<Canvas>() != null )
        {
            VillageManager.Instance.m_villageMain.GetComponentInParent<Canvas>().GetComponent<GraphicRaycaster>().enabled = false;
        }
    }

    private void OnDisable()
    {
        // Enable whole game screen input
        if ( VillageManager.Instance.m_villageMain.GetComponentInParent<Canvas>() != null )
        {
            VillageManager.Instance.m_villageMain.GetComponentInParent<Canvas>().GetComponent<GraphicRaycaster>().enabled = true;
        }

        // Only runs the flash when a hero collections menu exists in the scene.
        if ( FindObjectOfType<menu_HeroCollections>() != null )
        {
            FindObjectOfType<menu_HeroCollections>().StartWhiteFlash();
        }
    }

    private void Update()
    {
        if( m_UIShakeVar1 > 0f )
        {
            m_UIShakeVar2 += Time.deltaTime;
            m_UIShakeVar1 -= Time.deltaTime;

            // For the first 0.15 s the offsets add up from frame to frame. After that the element
            // goes back to its original spot each frame, so it moves by at most one offset.
            if( m_UIShakeVar2 > 0.15f )
                m_UIShakeUIElement.anchoredPosition = m_UIShakeUIOrigAnchoredPosition;

            // The integer overload of Random.Range leaves out the maximum, so the vertical step
            // runs from -10 to 9.
            m_UIShakeUIElement.anchoredPosition = new Vector2( m_UIShakeUIElement.anchoredPosition.x, m_UIShakeUIElement.anchoredPosition.y + UnityEngine.Random.Range( -10, 10 ) );

            if ( m_UIShakeVar1 <= 0f )
            {
                // Puts the element back in place once the 0.5 s of shaking is over.
                m_UIShakeUIElement.anchoredPosition = m_UIShakeUIOrigAnchoredPosition;
            }
        }
    }
}
