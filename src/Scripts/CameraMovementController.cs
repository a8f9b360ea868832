/*
 * Drives the main camera through a singleton rig: a controller object carries the camera's pose, a
 * child joint carries shake offsets, and the main camera sits under that joint at zero local pose.
 * Each effect (transition, punch, look-at, cutscene animation, shake, FOV blend) is a nested timer
 * object. Update advances every active effect, then UpdateOrientation applies them in a fixed
 * order, so later effects overwrite earlier ones. Effects also hand each other the pose to return
 * to, so a punch or cutscene started mid-transition returns to the transition's current pose. Each
 * effect is dropped once its IsDone reports true.
 */
using UnityEngine;
using Core;

public class CameraMovementController : MonoBehaviour
{
    /// <summary>
    /// Interpolates between two poses over m_Duration seconds of Time.deltaTime, eased by a curve.
    /// Callers must set both poses before calling CalculateOrientation.
    /// </summary>
    public class CameraTransition
    {
        public SimpleTransform m_TransitionOrigin = null;
        public SimpleTransform m_TransitionDestination = null;
        float m_Duration = 0;
        float m_Timer = Util.EPSILON;
        // easing
        AnimationCurve m_EaseCurve = AnimationCurve.EaseInOut( 0.0f, 0.0f, 1.0f, 1.0f); // can be null -- linear interp

        public CameraTransition( float duration)
        {
            m_Duration = duration;
        }
        public CameraTransition( float duration, AnimationCurve ease)
        {
            m_Duration = duration;
            // A curve with fewer than two keys is ignored, and the default ease-in-out curve
            // stays.
            if( ease.keys.Length > 1)
            {
                m_EaseCurve = ease;
            }
        }

        public void Update()
        {
            m_Timer += Time.deltaTime;
        }

        public SimpleTransform CalculateOrientation()
        {
            float timeStep = Mathf.Clamp01( m_Timer / m_Duration);
            // easing
            if( m_EaseCurve != null)
            {
                // Clamping a second time keeps a curve that overshoots 0..1 from pushing past
                // either pose. Example: duration 2 and timer 0.5 give 0.25, which the default
                // curve maps to 3(0.25)²-2(0.25)³ ≈ 0.156.
                timeStep = Mathf.Clamp01( m_EaseCurve.Evaluate( timeStep));
            }
            return SimpleTransform.Lerp( m_TransitionOrigin, m_TransitionDestination, timeStep);
        }

        public bool IsDone()
        {
            // Uses >=, and CalculateOrientation runs first in the same frame, so the frame that
            // reaches the duration still shows the destination pose.
            return m_Timer >= m_Duration;
        }
    }

    /// <summary>
    /// Moves the camera to a point short of a target while facing it, holds there, then returns.
    /// Each phase advances only after the previous one ends, and the punch is done when the return
    /// finishes.
    /// </summary>
    public class CameraPunch
    {
        CameraTransition    m_PunchIn;
        CameraTransition    m_PunchOut;

        float   m_HoldDuration;
        float   m_Timer = 0.0f;

        public CameraPunch( Vector3 punchTarget, float punchDistance, float punchDuration, float holdDuration, SimpleTransform originOrientation)
        {
            Vector3 dir = (punchTarget - originOrientation.GetPosition()).normalized;
            // Example: origin (0,0,0), target (0,0,10) and distance 2 put the stop at (0,0,8),
            // looking along +z.
            Vector3 destPosition = punchTarget - dir * punchDistance;
            SimpleTransform destOrientation = new SimpleTransform( destPosition, Quaternion.LookRotation( dir.normalized));
            m_HoldDuration = holdDuration;

            m_PunchIn = new CameraTransition( punchDuration);
            m_PunchIn.m_TransitionOrigin = originOrientation;
            m_PunchIn.m_TransitionDestination = destOrientation;

            // Punch-out shares destOrientation and originOrientation with punch-in by reference,
            // in reverse order, so later edits to either object reach both phases.
            m_PunchOut = new CameraTransition( punchDuration);
            m_PunchOut.m_TransitionOrigin = destOrientation;
            m_PunchOut.m_TransitionDestination = originOrientation;
        }

        public SimpleTransform GetPunchOrigin()
        {
            // This is the pose the punch returns to; the controller uses it as the origin for a
            // transition started mid-punch.
            return m_PunchOut.m_TransitionDestination;
        }
        // Punch out always has a destination set as if there is no look at active
        public void SetPunchOrigin( SimpleTransform origin)
        {
            // Only punch-out's end changes; punch-in keeps the pose it started from.
            m_PunchOut.m_TransitionDestination = origin;
        }

        // fixes the holding rotation of the camera, if there is an active look at
        public void SetPunchHoldingRotation( Quaternion origin)
        {
            // Both calls reach the same shared object, which the hold phase also returns. A
            // look-at can therefore steer the camera during the hold and at the start of the
            // return.
            m_PunchIn.m_TransitionDestination.SetRotation( origin);
            m_PunchOut.m_TransitionOrigin.SetRotation( origin);
        }

        public void Update()
        {
            if( !m_PunchIn.IsDone())
            {
                m_PunchIn.Update();
            }
            else if( m_Timer < m_HoldDuration)
            {
                // Hold time counts only after punch-in is done, and punch-out time only after the
                // hold ends; one phase advances per frame.
                m_Timer += Time.deltaTime;
            }
            else
            {
                m_PunchOut.Update();
            }
        }
        public SimpleTransform CalculateOrientation()
        {
            if( !m_PunchIn.IsDone())
            {
                return m_PunchIn.CalculateOrientation();
            }
            else if( m_Timer < m_HoldDuration)
            {
                return m_PunchIn.m_TransitionDestination;
            }
            else
            {
                return m_PunchOut.CalculateOrientation();
            }
        }
        public bool IsDone()
        {
            return m_PunchOut.IsDone();
        }
    }

    /// <summary>
    /// Rotates the camera toward a world point, or toward a point given in a transform's local
    /// space. It blends in over m_BlendDuration and stays active for m_Duration in total.
    /// </summary>
    public class CameraLookAt
    {
        float m_Duration;
        float m_BlendDuration;
        Transform m_LookAtTransform;
        float m_Timer = Util.EPSILON;
        Vector3 m_LookAtPoint = Vector3.zero;

        public CameraLookAt( Transform transform, Vector3 point, float duration, float blendDuration)
        {
            m_Duration = duration;
            m_BlendDuration = blendDuration;
            m_LookAtTransform = transform;
            m_LookAtPoint = point;
        }
        public CameraLookAt( Vector3 point, float duration, float blendDuration)
        {
            m_Duration = duration;
            m_BlendDuration = blendDuration;
            m_LookAtPoint = point;
        }

        public void Update()
        {
            m_Timer += Time.deltaTime;
        }

        public Quaternion CalculateRotation( SimpleTransform camera)
        {
            float timeStep = Mathf.Clamp01( m_Timer / m_BlendDuration);

            Vector3 lookatPoint = m_LookAtPoint;
            if( m_LookAtTransform != null)
            {
                // The offset is rotated by the transform and added to its position, so the target
                // follows the transform as it moves or turns.
                lookatPoint = m_LookAtTransform.position + (m_LookAtTransform.rotation * m_LookAtPoint);
            }
            var dir = (lookatPoint - camera.GetPosition()).normalized;
            Quaternion dest = Quaternion.LookRotation( dir);

            if( m_Timer > m_BlendDuration)
            {
                // After the blend window, the rotation snaps straight to the target direction
                // every frame.
                return dest;
            }

            // The slerp starts from the pose passed in, which is the controller's current
            // rotation. If nothing else rewrote that rotation this frame, it already holds last
            // frame's blended result, so the camera approaches faster than the linear fraction
            // alone.
            return Quaternion.Slerp( camera.GetRotation(), dest, timeStep);
        }

        public bool IsDone()
        {
            // m_Duration counts from the start with the blend included, so a duration shorter than
            // the blend ends the look-at mid-blend.
            return m_Timer > m_Duration;
        }
    }
    
    /// <summary>
    /// Plays a cutscene camera. It blends from a given pose into the cutscene's camera locator,
    /// follows the locator, and after the cutscene reports done blends back to the stored animation
    /// origin.
    /// </summary>
    public class CameraAnimation
    {
        CutScene2 m_CutScene = null;

        // blend transition from current camera location to be same as first position of LookAt
        CameraTransition m_BlendIn = null;
        // blend transition from cutscene lookat to before LookAt
        CameraTransition m_BlendOut = null;

        bool m_HasStarted = false;

        public CameraAnimation( CutScene2 cutScene)
        {
            m_CutScene = cutScene;
            // The blend-out's destination is filled in later through SetAnimationOrigin, and its
            // origin only when the cutscene finishes.
            m_BlendOut = new CameraTransition(m_CutScene.blendOutDuration);
        }

        public SimpleTransform GetAnimationOrigin()
        {
            return m_BlendOut.m_TransitionDestination;
        }

        public void SetAnimationOrigin( SimpleTransform origin)
        {
            m_BlendOut.m_TransitionDestination = origin;
        }

        public void BlendInToAnimation( SimpleTransform origin, float duration)
        {
            m_BlendIn = new CameraTransition( duration);
            m_BlendIn.m_TransitionOrigin = origin;
            m_HasStarted = true;
        }

        public bool HasStarted()
        {
            return m_HasStarted;
        }

        public void Update()
        {
            if( m_CutScene == null)
            {
                // Blend-out time runs only after the cutscene object is gone.
                m_BlendOut.Update();
            }
            // m_BlendIn exists only after BlendInToAnimation, which is also what sets HasStarted.
            // The controller calls Update only once HasStarted is true.
            if( !m_BlendIn.IsDone())
            {
                m_BlendIn.Update();
            }
        }

        public SimpleTransform CalculateOrientation()
        {
            if( m_CutScene == null)
            {
                return m_BlendOut.CalculateOrientation();
            }
            else if( m_CutScene.isDone)
            {
                // Records where the cutscene camera ended as the blend-out's start, then destroys
                // the cutscene.
                m_BlendOut.m_TransitionOrigin = new SimpleTransform( m_CutScene.cutsceneCameraLocator);
                if( m_CutScene.isMirrored) // 2D cut scenes need to be mirrored!
                    m_BlendOut.m_TransitionOrigin = SimpleTransform.Reflect2D( m_BlendOut.m_TransitionOrigin, new Ray2D( Util.Vector3To2( m_CutScene.transform.position), Util.Vector3To2( m_CutScene.transform.forward)));

                // Unity destroys the object at the end of the frame, after which its null
                // comparison is true. Later calls then take the blend-out branch above, while this
                // frame still reads the locator.
                CleanUp();
            }

            if( !m_BlendIn.IsDone())
            {
                // The destination is re-read every frame because the locator moves with the
                // cutscene.
                m_BlendIn.m_TransitionDestination =  new SimpleTransform( m_CutScene.cutsceneCameraLocator);
                if( m_CutScene.isMirrored) // 2D cut scenes need to be mirrored!
                    m_BlendIn.m_TransitionDestination = SimpleTransform.Reflect2D( m_BlendIn.m_TransitionDestination, new Ray2D( Util.Vector3To2( m_CutScene.transform.position), Util.Vector3To2( m_CutScene.transform.forward)));

                return m_BlendIn.CalculateOrientation();
            }

            // When mirrored, the pose is reflected across the 2D ray through the cutscene's
            // position along its forward direction.
            SimpleTransform animationTargetOrigin = new SimpleTransform( m_CutScene.cutsceneCameraLocator);
            if( m_CutScene.isMirrored) // 2D cut scenes need to be mirrored!
                animationTargetOrigin = SimpleTransform.Reflect2D( animationTargetOrigin, new Ray2D( Util.Vector3To2( m_CutScene.transform.position), Util.Vector3To2( m_CutScene.transform.forward)));

            return animationTargetOrigin;
        }

        public bool IsDone()
        {
            // Done requires all three: blend-in begun, cutscene destroyed and blend-out finished.
            return HasStarted() && m_CutScene == null && m_BlendOut.IsDone();
        }

        public void CleanUp()
        {
            if( m_CutScene != null)
                Destroy( m_CutScene.gameObject);
        }
    }

    /// <summary>
    /// Produces a random positional offset for the shake joint. The offset is zero during the
    /// delay, then scaled by a rise-and-fall envelope across m_Duration.
    /// </summary>
    public class CameraShake
    {
        float m_Duration = 0;
        float m_Delay = 0;
        float m_Strength = 0;
        float m_Timer = Util.EPSILON;
        static readonly float BASE_TREMOR_DURATION = 0.1f;
        public CameraShake( float strength, float duration, float delay)
        {
            m_Duration = duration;
            m_Delay = delay;
            m_Strength = strength;
        }

        public void Update()
        {
            // Advances with TimeScaleManager's RealDeltaTime, unlike the other effects, which use
            // Time.deltaTime.
            m_Timer += TimeScaleManager.Get().RealDeltaTime();
        }

        public SimpleTransform CalculateOrientation()
        {
            if( m_Timer < m_Delay)
            {
                return new SimpleTransform( Vector3.zero, Quaternion.identity);
            }
            // Triangle envelope: 0 at the start, 1 at the midpoint, 0 at the end. Example:
            // duration 1 and 0.25 s past the delay give 0.5, so with strength 3 each axis offset
            // falls within ±1.5.
            float currentStrength = 1.0f - Mathf.Abs( 1.0f - 2.0f * Mathf.Clamp01( (m_Timer - m_Delay) / m_Duration));
            // Only position jitters; rotation stays identity. A fresh random offset is drawn on
            // every call rather than accumulated.
            SimpleTransform newRotationJitter =  new SimpleTransform( new Vector3( Random.Range(-currentStrength * m_Strength, currentStrength * m_Strength),
                                                                        Random.Range(-currentStrength * m_Strength, currentStrength * m_Strength),
                                                                        Random.Range(-currentStrength * m_Strength, currentStrength * m_Strength)),
                                                            Quaternion.identity); 
            return  newRotationJitter;
        }

        public bool IsDone()
        {
            // Done only after the delay plus the full duration have passed.
            return m_Timer > m_Delay + m_Duration;
        }
    }

    /// <summary>
    /// Blends a field-of-view value the same way CameraTransition blends poses, with the same
    /// default curve and key-count rule.
    /// </summary>
    public class CameraFOVBlend
    {
        public float m_OriginFOV = 0;
        public float m_TargetFOV = 0;

        float m_Duration = 0;
        float m_Timer = Util.EPSILON;
        // easing
        AnimationCurve m_EaseCurve = AnimationCurve.EaseInOut( 0.0f, 0.0f, 1.0f, 1.0f); // can be null -- linear interp
        
        public CameraFOVBlend( float duration)
        {
            m_Duration = duration;
        }

        public CameraFOVBlend( float duration, AnimationCurve ease)
        {
            m_Duration = duration;
            if( ease.keys.Length > 1)
            {
                m_EaseCurve = ease;
            }
        }

        public void Update()
        {
            m_Timer += Time.deltaTime;
        }

        public float CalculateFOV()
        {
            float timeStep = Mathf.Clamp01( m_Timer / m_Duration);
            // easing
            if( m_EaseCurve != null)
            {
                timeStep = Mathf.Clamp01( m_EaseCurve.Evaluate( timeStep));
            }
            float newFOV = Mathf.Lerp( m_OriginFOV, m_TargetFOV, timeStep);
            return newFOV;
        }

        public bool IsDone()
        {
             // Uses > where CameraTransition uses >=, so a timer exactly equal to the duration
             // runs one more frame.
             return m_Timer > m_Duration;
        }
    }

    /// <summary>
    /// Set in Awake and cleared in OnDestroy; at most one controller is kept.
    /// </summary>
    static CameraMovementController s_Singleton;

    CameraTransition    m_Transition;
    CameraPunch         m_Punch;

    CameraLookAt        m_LookAt;

    // animation
    SimpleTransform     m_AnimationEndOrientation;
    CameraAnimation     m_Animation;

    // shake data
    CameraShake         m_Shake;
    CameraFOVBlend      m_FOVBlend;
    // jitter
    Transform m_ShakeJoint;
    float m_BaseFOV = 0.0f;

    /// <summary>
    /// Written into the projection matrix's horizontal scale entry in Start; the vertical entry is
    /// derived from it.
    /// </summary>
    public static readonly float FIXED_WIDTH = 3.38423f;

    public static CameraMovementController Instance()
    {
        // Creates the controller on first use; returns null outside play mode.
        return s_Singleton == null ? Create() : s_Singleton;
    }

    public static CameraMovementController Get()
    {
        // Unlike Instance, this never creates a controller and may return null.
        return s_Singleton;
    }

    public static CameraMovementController Create()
    {
        // we're in the editor -- don't instantiate
        if( s_Singleton != null || !Application.isPlaying)
        {
            // Also reached when a controller already exists, so Instance returns null only outside
            // play mode.
            return null;
        }

        // AddComponent runs Awake immediately, which registers the singleton and builds the shake
        // joint.
        CameraMovementController newController = (new GameObject("CameraMovementController")).AddComponent<CameraMovementController>();
        // Calling Start directly sets up the camera rig and projection now rather than before the
        // next Update. Unity still calls Start itself later, which repeats the setup.
        newController.Start();

        return newController;
    }

    public void StartTransition( SimpleTransform destination, float duration, AnimationCurve ease = null)
    {
        // An active cutscene animation is dropped, and the transition takes over.
        if( m_Animation != null)
        {
            // cutscenes should never transition...
            m_Animation = null;
            Debug.LogError( "CameraMovementController.StartTransition: Camera transition started while a camera animation is playing.");
        }

        if( ease == null)
        {
            m_Transition = new CameraTransition( duration);
        }
        else
        {
            m_Transition = new CameraTransition( duration, ease);
        }

        m_Transition.m_TransitionDestination = destination;
        // Mid-punch, the transition begins from the pose the punch would return to; otherwise it
        // begins from the controller's current pose.
        m_Transition.m_TransitionOrigin = (m_Punch != null ? m_Punch.GetPunchOrigin() : new SimpleTransform( transform));

        // Applies the new state in the same frame instead of waiting for the next Update.
        UpdateOrientation();
    }

    public bool IsInTransition()
    {
        return m_Transition != null;
    }

    public void StartPunch( Vector3 punchTarget, float punchDistance, float punchDuration, float holdDuration)
    {
        // A new punch replaces any running one and starts from the controller's current pose.
        m_Punch = new CameraPunch( punchTarget, punchDistance, punchDuration, holdDuration, new SimpleTransform( transform));

        // update transition animation player
        if( m_Animation != null)
        {
            // When a cutscene is interrupted, the punch returns to the pose the animation would
            // have blended back to, and the cutscene object is destroyed.
            m_Punch.SetPunchOrigin( m_Animation.GetAnimationOrigin());
            m_Animation.CleanUp();
            m_Animation = null;
        }

        UpdateOrientation();
    }

    public bool IsInPunch()
    {
        return m_Punch != null;
    }

    public void StartLookAt( Transform transform, Vector3 point, float duration, float blendDuration = 0.25f)
    {
        m_LookAt = new CameraLookAt( transform, point, duration, blendDuration);
        UpdateOrientation();
    }

    public void StartLookAt( Vector3 point, float duration, float blendDuration = 0.25f)
    {
        m_LookAt = new CameraLookAt( point, duration, blendDuration);
        UpdateOrientation();
    }

    // play animation, if we're not animating, but will in the future, just gotta know where to end in case someone punches along the way
    public void SetAnimationEndOrientation( SimpleTransform destination)
    {
        // Before SetupAnimation runs, the pose waits in m_AnimationEndOrientation and is handed
        // over when the animation is created.
        if( m_Animation != null)
        {
            m_Animation.SetAnimationOrigin( destination);
        }
        else
        {
            m_AnimationEndOrientation = destination;
        }
    }

    public void SetupAnimation( CutScene2 cutScene)
    {
        if( m_Punch != null)
        {
            // Ignored without a message while a punch runs.
            return;
        }
        else if( m_Animation != null)
        {
            Debug.LogError( "CameraMovementController.SetupAnimation: Cannot start new camera animation while another camera animation is playing.");
            return;
        }

        m_Animation = new CameraAnimation( cutScene);
        // Without a pending end pose, the animation returns to where the controller is now. A
        // pending pose is used once and then cleared.
        if( m_AnimationEndOrientation == null) // ok, no one punched us while we were getting ready 
        {
            m_Animation.SetAnimationOrigin( new SimpleTransform( transform));
        }
        else
        {
            m_Animation.SetAnimationOrigin( m_AnimationEndOrientation);
            m_AnimationEndOrientation = null;    
        }
    }
    
    // should be called after AnimationController.Play(), if we want to blend from a certain position
    public void BlendInToAnimation( SimpleTransform origin, float duration)
    {
        // Requires SetupAnimation first; until this runs, Update and UpdateOrientation skip the
        // animation.
        if( m_Animation == null)
        {
            Debug.LogError( "CameraMovementController.BlendInToAnimation: Camera animation is null.");
            return;
        }

        m_Animation.BlendInToAnimation( origin, duration);
        UpdateOrientation();
    }

    public bool IsInAnimation()
    {
        return m_Animation != null;
    }

    public void StartShake(  float strength, float duration, float delay = 0.0f)
    {
        m_Shake = new CameraShake( strength, duration, delay);
        UpdateOrientation();
    }

    public void BlendFOV( float fov, float duration, bool temporary, AnimationCurve ease = null)
    {
        // A temporary blend leaves the base FOV, which GetBaseFOV returns, unchanged.
        if( !temporary)
        {
            m_BaseFOV = fov;
        }
        if( ease == null)
        {
            m_FOVBlend = new CameraFOVBlend( duration);
        }
        else
        {
            m_FOVBlend = new CameraFOVBlend( duration, ease);
        }
        // Blends from whatever FOV the camera has now, so a new blend takes over from an old one
        // without a jump.
        m_FOVBlend.m_OriginFOV = Camera.main.fieldOfView;
        m_FOVBlend.m_TargetFOV = fov;

        UpdateOrientation();
    }

    public float GetBaseFOV()
    {
        return m_BaseFOV;
    }

    void Awake()
    {
        // A second controller destroys its own GameObject and leaves the existing singleton in
        // place.
        if( s_Singleton != null)
        {
            Destroy( this.gameObject);
            return;
        }

        s_Singleton = this;

        // The joint sits between the controller and the camera, so shake offsets stay separate
        // from the pose written to the controller.
        m_ShakeJoint = (new GameObject( "ShakeJoint")).transform;
        m_ShakeJoint.parent = transform;

        m_ShakeJoint.localPosition = Vector3.zero;
        m_ShakeJoint.localRotation = Quaternion.identity;
    }

    void OnDestroy()
    {
        if( s_Singleton == this)
            s_Singleton = null;
    }

    void Start()
    {
        // Copies the camera's pose onto the controller before reparenting, so moving the camera
        // under the joint leaves its world pose unchanged.
        transform.position = Camera.main.transform.position;
        transform.rotation = Camera.main.transform.rotation;

        Camera.main.transform.parent = m_ShakeJoint;

        float aspect = (float)Screen.width / (float)Screen.height;

        Matrix4x4 projectionMatrix = Camera.main.projectionMatrix;
        
        projectionMatrix[ 0, 0] = FIXED_WIDTH;
        // The horizontal scale is fixed and the vertical one grows with aspect, so wider screens
        // get a narrower vertical view.
        projectionMatrix[ 1, 1] = projectionMatrix[ 0, 0] * aspect;
        
        // Converts the vertical scale to degrees as 2·atan(1/m11). Example: at 16:9, m11 ≈ 6.016,
        // which gives a base FOV of about 18.9 degrees.
        m_BaseFOV = Mathf.Atan( 1.0f/ projectionMatrix[ 1, 1]) * 360 / Mathf.PI;
        Camera.main.projectionMatrix = projectionMatrix;
        Camera.main.fieldOfView = m_BaseFOV;

        // The main camera and any cameras under it all get the same projection.
        Camera[] cams = Camera.main.GetComponentsInChildren<Camera>();
        foreach( Camera c in cams)
        {
            c.projectionMatrix = projectionMatrix;
        }
    }

    /// <summary>
    /// Advances every active effect first, then applies them all in one pass.
    /// </summary>
    void Update()
    {
        if( m_Transition != null)
        {
            m_Transition.Update();
        }
        if( m_Punch != null)
        {
            m_Punch.Update();
        }
        if( m_LookAt != null)
        {
            m_LookAt.Update();
        }
        if( m_Animation != null && m_Animation.HasStarted())
        {
            m_Animation.Update();
        }
        if( m_Shake != null)
        {
            m_Shake.Update();
        }
        if( m_FOVBlend != null)
        {
            m_FOVBlend.Update();
        }

        UpdateOrientation();
    }

    void UpdateOrientation()
    {
        // Does nothing until Start has put the main camera under the shake joint, or once the
        // camera has been moved elsewhere.
        if( Camera.main == null || Camera.main.transform.parent != m_ShakeJoint)
        {
            return;
        }

        // The camera is kept at zero local pose so that the controller and the joint alone place
        // it.
        Camera.main.transform.localPosition = Vector3.zero;
        Camera.main.transform.localRotation = Quaternion.identity;

        // transition
        if( m_Transition != null)
        {
            SimpleTransform timedPositionRotation = m_Transition.CalculateOrientation();
            transform.position = timedPositionRotation.GetPosition();
            transform.rotation = timedPositionRotation.GetRotation();

            // The transition's current pose becomes the return pose for any animation or punch, so
            // they end where the transition currently is.
            if( m_Animation != null)
            {
                m_Animation.SetAnimationOrigin( timedPositionRotation);
            }
            if( m_Punch != null)
            {
                m_Punch.SetPunchOrigin( timedPositionRotation);
            }
            
            if( m_Transition.IsDone())
            {
                m_Transition = null;
            }
        }

        // punching
        if( m_Punch != null)
        {
            // Overrides the transition's pose while a punch runs.
            SimpleTransform timedPositionRotation = m_Punch.CalculateOrientation();
            transform.position = timedPositionRotation.GetPosition();
            transform.rotation = timedPositionRotation.GetRotation();

            if( m_Punch.IsDone())
            {
                m_Punch = null;
            }
        }

        // look at
        if( m_LookAt != null)
        {
            // Changes only rotation, on top of whatever the transition or punch set, then passes
            // the result on to the animation and the punch hold.
            transform.rotation = m_LookAt.CalculateRotation( new SimpleTransform( transform));
            if( m_Animation != null)
            {
                m_Animation.SetAnimationOrigin( new SimpleTransform( transform));
            }
            if( m_Punch != null)
            {
                m_Punch.SetPunchHoldingRotation( transform.rotation);
            }

            if( m_LookAt.IsDone())
            {
                m_LookAt = null;
            }
        }

        // animating
        if( m_Animation != null && m_Animation.HasStarted())
        {
            // A started animation is applied last among the pose effects, so it overrides
            // transition, punch and look-at.
            SimpleTransform timedPositionRotation = m_Animation.CalculateOrientation();

            transform.position = timedPositionRotation.GetPosition();
            transform.rotation = timedPositionRotation.GetRotation();

            if( m_Animation.IsDone())
            {
                m_Animation = null;
            }
        }

        if( m_Shake != null)
        {
            // The shake moves only the joint, leaving the controller's pose to the effects above.
            SimpleTransform timedPositionRotation = m_Shake.CalculateOrientation();

            m_ShakeJoint.localPosition = timedPositionRotation.GetPosition();
            m_ShakeJoint.localRotation = timedPositionRotation.GetRotation();

            if( m_Shake.IsDone())
            {
                // The joint is zeroed when the shake ends, because the last random offset would
                // otherwise stay.
                m_Shake = null;

                // set the shake joint to the correct rotation
                m_ShakeJoint.localPosition = Vector3.zero;
                m_ShakeJoint.localRotation = Quaternion.identity;
            }
        }

        if( m_FOVBlend != null)
        {
            // After a FOV blend, the projection is rebuilt from the vertical FOV instead of the
            // fixed horizontal scale set in Start.
            Camera.main.fieldOfView = m_FOVBlend.CalculateFOV();

            float aspect = (float)Screen.width / (float)Screen.height;

            Matrix4x4 projectionMatrix = Camera.main.projectionMatrix;
            // Example: 60 degrees gives m11 = 1/tan(30°) ≈ 1.732, and at 16:9 m00 ≈ 0.974.
            projectionMatrix[ 1, 1] = 1.0f/ Mathf.Tan(Camera.main.fieldOfView / 360 * Mathf.PI);
            projectionMatrix[ 0, 0] = projectionMatrix[ 1, 1] / aspect;
            Camera.main.projectionMatrix = projectionMatrix;

            Camera[] cams = Camera.main.GetComponentsInChildren<Camera>();
            foreach( Camera c in cams)
            {
                c.projectionMatrix = projectionMatrix;
            }   
            if( m_FOVBlend.IsDone())
            {
                m_FOVBlend = null;
            }
        }
    }
}
