/*
 * Swaps which mask sits on a character's face. The outgoing mask flies back to its rest spot and
 * the incoming one flies from its rest spot to the face bone, both along a curved path. Awake
 * records each mask root's rest local position and an arc direction before anything moves it.
 * Update compares the public m_SetMaskType with the current type: while they match it keeps the
 * current mask pinned to m_FaceBone, and when they differ it runs one timed switch lasting
 * m_AnimationDuration.
 */
using Core;
using UnityEngine;

public class ShardOfWhispersMaskHandler : MonoBehaviour
{
    /// <summary>
    /// Indexed by the integer value of SoWMaskType everywhere in this class, so element order must
    /// follow that enum.
    /// </summary>
    [SerializeField]
    [EnumList(typeof(SoWMaskType))]
    private Transform[]         m_MaskRoots = new Transform[0];
    [SerializeField]
    private Transform           m_FaceBone;
    [SerializeField]
    private AnimationCurve      m_AnimateInCurve;
    [SerializeField]
    private AnimationCurve      m_AnimateOutCurve;
    [SerializeField]
    private float               m_ArcHeight = 1f;
    [SerializeField]
    private float               m_ArcApex = 1.3f;
    [SerializeField]
    private float               m_ArcFocusHeight = 0f;
    [SerializeField]
    private float               m_AnimationDuration = 1f;
    public SoWMaskType          m_SetMaskType = SoWMaskType.None;

    private Animator[]          m_MaskAnimators;
    private Vector3[]           m_OriginPositions;
    private Vector3[]           m_ArcNormals;
    private bool                m_SwitchingMasks = false;
    private float               m_Timer = 0f;
    private SoWMaskType         m_CurrentType = SoWMaskType.None;
    private SoWMaskType         m_PreviousType = SoWMaskType.None;

    public static readonly int  ANIMATOR_TRIGGER_MASKIN = Animator.StringToHash("maskIn");
    public static readonly int  ANIMATOR_TRIGGER_MASKOUT = Animator.StringToHash("maskOut");

    /// <summary>
    /// Gives the direction in the XY plane from the focus point (0, m_ArcFocusHeight) to the mask's
    /// local position, with Z dropped. For example, position (0.3, 1.0, 0.2) with focus height 0.6
    /// gives (0.3, 0.4, 0), normalised to (0.6, 0.8, 0).
    /// </summary>
    private Vector3 CalculateArcNormal(int index)
    {
        return new Vector3(m_MaskRoots[index].localPosition.x, m_MaskRoots[index].localPosition.y - m_ArcFocusHeight, 0f).normalized;
    }

    /// <summary>
    /// Records the outgoing type before taking the requested one, so that Update can animate both
    /// masks during the switch.
    /// </summary>
    private void StartMaskSwitchAnimation()
    {
        m_PreviousType = m_CurrentType;
        m_CurrentType = m_SetMaskType;
        m_SwitchingMasks = true;
        m_Timer = 0f;
    }

    /// <summary>
    /// Snaps both position and rotation every frame, so the worn mask follows the face bone
    /// exactly.
    /// </summary>
    private void SetCurrentMaskOrientation()
    {
        int maskTypeIndex = (int)m_CurrentType;

        m_MaskRoots[maskTypeIndex].position = m_FaceBone.position;
        m_MaskRoots[maskTypeIndex].rotation = m_FaceBone.rotation;
    }

    /// <summary>
    /// Origins and normals are kept in this transform's local space and converted each call, so the
    /// path follows the character as it moves. When reverse is true the endpoints and rotations
    /// swap and the apex is mirrored, so an apex of 1.3 becomes -0.3 and the outgoing mask retraces
    /// the incoming path.
    /// </summary>
    private void AnimateMaskOrientation(SoWMaskType maskType, float delta, bool reverse)
    {
        int     maskTypeIndex = (int)maskType;
        Vector3 originPosition = transform.TransformPoint(m_OriginPositions[maskTypeIndex]);
        Vector3 arcNormal = transform.TransformVector(m_ArcNormals[maskTypeIndex]);

        m_MaskRoots[maskTypeIndex].position = Util.LerpArc3( 
            reverse ? m_FaceBone.position : originPosition, 
            reverse ? originPosition : m_FaceBone.position,
            arcNormal,
            m_ArcHeight,
            reverse ? 1f - m_ArcApex : m_ArcApex,
            delta);
        m_MaskRoots[maskTypeIndex].rotation = Quaternion.Slerp(
            reverse ? m_FaceBone.rotation : transform.rotation,
            reverse ? transform.rotation : m_FaceBone.rotation,
            delta);
    }

    private void Awake()
    {
        m_MaskAnimators = new Animator[m_MaskRoots.Length];

        for (int i = 0; i < m_MaskAnimators.Length - 1; i++)
        {
            if (m_MaskRoots[i] == null)
            {
                Debug.LogError("ShardOfWhispersMaskHandler.Awake: " + ((SoWMaskType)i) + " mask root is null.");
            }
            else
            {
                m_MaskAnimators[i] = m_MaskRoots[i].GetComponent<Animator>();

                if (m_MaskAnimators[i] == null)
                {
                    Debug.LogError("ShardOfWhispersMaskHandler.Awake: " + ((SoWMaskType)i) + " mask has no animator.");
                }
            }
        }

        // Rest positions are captured here, before Update moves any root. Null roots leave zero
        // entries. These local positions are later converted with this object's transform, so they
        // are treated as relative to it.
        m_OriginPositions = new Vector3[m_MaskRoots.Length];
        m_ArcNormals = new Vector3[m_MaskRoots.Length];

        for (int i = 0; i < m_MaskRoots.Length; i++)
        {
            if (m_MaskRoots[i] == null)
            {
                continue;
            }

            m_OriginPositions[i] = m_MaskRoots[i].localPosition;
            m_ArcNormals[i] = CalculateArcNormal(i);
        }
    }

    /// <summary>
    /// A change to m_SetMaskType while a switch is running is picked up only after that switch has
    /// finished.
    /// </summary>
    private void Update()
    {
        // Set the initial mask
        if (!m_SwitchingMasks)
        {
            if (m_SetMaskType == m_CurrentType)
            {
                if (m_CurrentType != SoWMaskType.None)
                {
                    SetCurrentMaskOrientation();
                }

                return;
            }
            else
            {
                StartMaskSwitchAnimation();
            }
        }

        m_Timer += Time.deltaTime;
        // With a duration of 1 s and 0.4 s elapsed, value is 0.4, and that value is fed to both
        // curves.
        float value = Mathf.Clamp01(m_Timer / m_AnimationDuration);

        if (m_CurrentType != SoWMaskType.None)
        {
            AnimateMaskOrientation(m_CurrentType, m_AnimateInCurve.Evaluate(value), false);
        }

        if (m_PreviousType != SoWMaskType.None)
        {
            AnimateMaskOrientation(m_PreviousType, m_AnimateOutCurve.Evaluate(value), true);
        }

        // On the next frame the not-switching branch above pins the new mask, or starts another
        // switch if the request has changed meanwhile.
        if (m_Timer > m_AnimationDuration)
        {
            m_SwitchingMasks = false;
        }
    }

    /// <summary>
    /// In edit mode only, draws each mask's arc to the face bone as a red polyline of 100 points
    /// shaped by the out curve. It reads rest positions directly because Awake has not run.
    /// </summary>
    void OnDrawGizmos()
    {
        if (!Application.isPlaying)
        {
            Gizmos.color = Color.red;

            for (int i = 0; i < m_MaskRoots.Length; i++)
            {
                if (m_MaskRoots[i] == null)
                {
                    continue;
                }

                Vector3 origin = transform.TransformPoint(m_MaskRoots[i].localPosition);
                Vector3 arcNormal = transform.TransformVector(CalculateArcNormal(i));
                Vector3 last = m_MaskRoots[i].position;

                for (int j = 0; j < 100; j++)
                {
                    Vector3 position = Util.LerpArc3(origin, m_FaceBone.position, arcNormal, m_ArcHeight, m_ArcApex, m_AnimateOutCurve.Evaluate((float)j / 99f));
                    Gizmos.DrawLine(last, position);
                    last = position;
                }
            }
        }
    }
}
