/*
 * Plays a sequence of camera animation clips anchored to a character or target, optionally fading
 * out other battle characters while it runs. startCutScene launches doCutScene, which gathers fade
 * targets, waits the start delay and fades characters out. It then builds a camera locator under
 * this object, hands itself to CameraMovementController, and plays each CutSceneData clip in turn.
 * When all clips finish it fades characters back in, returns the FOV to base and sets isDone;
 * OnDestroy does the same restore if destroyed early. The coroutine reads charTransform,
 * targetTransform, involvedCharacters, fixedRotation and fadeOn.
 */
using UnityEngine;
using Core;
using System;
using System.Collections;
using System.Collections.Generic;

public class CutScene2 : MonoBehaviour {

    [Serializable]
    public class CutSceneData {
        public AnimationClip clip;
        public AttachType attachTo;
        public float blendInDuration;
        /// <summary>
        /// Zero or below leaves the field of view unchanged for that clip.
        /// </summary>
        public float fov;
        /// <summary>
        /// When set, this object is reparented to the attach point and stays under it for the
        /// remaining clips.
        /// </summary>
        public bool attachAsChild;

        public CutSceneData() {
            clip = null;
            attachTo = AttachType.Character;
            blendInDuration = 0f;
            fov = 0f;
            attachAsChild = false;
        }

    }

    public enum AttachType {
        Character,
        Target
    }

    //ACCESSORS, VARIABLES, CONST

    public CutSceneData[] cutSceneData;

    public float blendOutDuration;

    public float delay;

    [HideInInspector]
    public Transform charTransform = null;
    [HideInInspector]
    public Transform targetTransform = null;

    [NonSerialized]
    public Transform cutsceneCameraLocator = null;

    /// <summary>
    /// Set per clip from the attach point's negative z scale.
    /// </summary>
    [NonSerialized]
    public bool isMirrored = false;
    [NonSerialized]
    public bool isDone = false;
    [NonSerialized]
    public Quaternion fixedRotation = Quaternion.identity;
    /// <summary>
    /// Characters listed here are excluded from fading, matched by instance ID.
    /// </summary>
    [NonSerialized]
    public List<GameObject> involvedCharacters = new List<GameObject>();
    [NonSerialized]
    public bool fadeOn = true;


    /// <summary>
    /// The end colour matches the start colour but is fully transparent; the three timing values
    /// are replaced by FadeCharactersOut and FadeCharactersIn.
    /// </summary>
    private FadeBehaviour.FadeDetails details = new FadeBehaviour.FadeDetails(
                                                    new Color(0.05f, 0.1f, 0.5f, 1f),
                                                    new Color(0.05f, 0.1f, 0.5f, 0f),
                                                    0f,
                                                    0f,
                                                    0f);

    private FadeBehaviour.FadeTarget[] fades = new FadeBehaviour.FadeTarget[0];

    //CLASS METHODS

    private void SetupFades () {
        // Collects each material slot with a _Color property and non-zero alpha. It looks at
        // renderers under each BattleChar object tagged Character, skipping particle renderers and
        // involved characters.
        List<FadeBehaviour.FadeTarget> fadeTargets = new List<FadeBehaviour.FadeTarget>();

        foreach (BattleChar bc in UnityEngine.Object.FindObjectsOfType<BattleChar>()) {
            GameObject character = bc.gameObject;
            if (character.tag != "Character") {
                continue;
            }
            if (involvedCharacters.Exists(x => x.GetInstanceID() == character.GetInstanceID())) {
                continue;
            }

            foreach (Renderer renderer in character.GetComponentsInChildren<Renderer>()) {
                if (renderer.GetType() == typeof(ParticleSystemRenderer)) {
                    continue;
                }
                for (int i = 0; i < renderer.materials.Length; i++) {
                    if (renderer.materials[i].HasProperty("_Color") &&
                        !Util.Approximately(renderer.materials[i].color.a, 0f)) {

                        fadeTargets.Add(new FadeBehaviour.FadeTarget(
                                            renderer,
                                            i,
                                            FadeBehaviour.DEFAULT_FADE_SHADER));
                    }
                    
                }
            }
            
        }

        this.fades = fadeTargets.ToArray();
    }

    public void startCutScene() {
        StartCoroutine( doCutScene() );
    }

    /// <summary>
    /// Any missing piece returns false, so such targets still fade; only a BattleChar whose
    /// animator reports dead is excluded from both fades.
    /// </summary>
    private bool IsDead(FadeBehaviour.FadeTarget fadeTarget) {
        if (fadeTarget == null) {
            return false;
        }
        FadeBehaviour targetBehaviour = fadeTarget.GetFadeBehaviour();
        if (targetBehaviour == null) {
            return false;
        }
        BattleChar bc = targetBehaviour.GetComponent<BattleChar>();
        if (bc == null) {
            Debug.LogError(string.Format("{0}.CutScene.IsDead: FadeBehaviour does not have a battleChar script on it.", 
                targetBehaviour.name));
            return false;
        }
        return bc.IsAnimatorDead();
    }

    /// <summary>
    /// With no clips it returns before fading or hiding overhead panels. The first clip's blend-in
    /// is split into a third and two thirds, e.g. 0.9s gives 0.3 and 0.6.
    /// </summary>
    private void FadeCharactersOut() {
        if (cutSceneData.Length <= 0) {
            return;
        }

        details = new FadeBehaviour.FadeDetails(details, 0f, cutSceneData[0].blendInDuration/3f, cutSceneData[0].blendInDuration * 2f/3f);

        foreach (FadeBehaviour.FadeTarget fadeTarget in this.fades) {
            if (fadeTarget == null) {
                continue;
            }
            if (IsDead(fadeTarget)) {
                continue;
            }
            fadeTarget.StartFade(details, false, false);
        }

        if (BattleUIManager.Instance()) {
            BattleUIManager.Instance().hideAllOverheadPanels();
        }
    }
    
    /// <summary>
    /// Reverses each target's fade over blendOutDuration split the same way, and shows overhead
    /// panels even when no fade targets were collected.
    /// </summary>
    private void FadeCharactersIn() {

        details = new FadeBehaviour.FadeDetails(details, 0f, blendOutDuration/3f, blendOutDuration * 2f/3f);

        foreach (FadeBehaviour.FadeTarget fadeTarget in this.fades) {
            if (fadeTarget == null) {
                continue;
            }            
            if (IsDead(fadeTarget)) {
                continue;
            }

            fadeTarget.StartFade(fadeTarget.InstantiateReverseFade(details), false, false);
        }

        if (BattleUIManager.Instance() != null) {
            BattleUIManager.Instance().showAllOverheadPanels();
        }
    }
    
    /// <summary>
    /// SetupFades runs before the first yield, so fadeOn must be set before startCutScene is
    /// called; a near-zero start delay is skipped.
    /// </summary>
    private IEnumerator doCutScene() {
        if (fadeOn) {
            SetupFades();
        }

        if (this.delay > Util.SUPER_LOW_PRECISION_EPSILON) {
            yield return new WaitForSeconds(this.delay);
        }

        FadeCharactersOut();

        cutsceneCameraLocator = new GameObject("CutScene_Camera_Locator").transform;
        cutsceneCameraLocator.parent = this.transform;
        cutsceneCameraLocator.localEulerAngles = Vector3.zero;
        cutsceneCameraLocator.localPosition = Vector3.zero;

        Animation cameraAnimation = cutsceneCameraLocator.gameObject.AddComponent<Animation>();
        cameraAnimation.playAutomatically = false;

        CameraMovementController cmc = CameraMovementController.Instance();
        cmc.SetupAnimation(this);
        
        // For each clip, this object is anchored to the chosen transform and mirroring is
        // recorded. The clip then plays on the locator, and the camera blends into it; the loop
        // waits for the clip to end before the next.
        for (int i = 0; i < cutSceneData.Length; i++) {
            //ASSIGN WHAT WE ARE USING AS THE GENERIC ATTACH POINT.
            Transform attachedTransform = GetAttachedTransform(cutSceneData[i]);

            if (cutSceneData[i].attachAsChild) {
                this.transform.SetParent(attachedTransform, true);
                this.transform.localRotation = Quaternion.identity;
            } else {
                // Unparented clips take fixedRotation in world space, while child attachment
                // zeroes local rotation so the anchor's rotation applies.
                this.transform.rotation = this.fixedRotation;                    
            }

            this.transform.position = attachedTransform.position;

            isMirrored = IsMirrored(attachedTransform);
            
            cameraAnimation.AddClip(cutSceneData[i].clip, "camClip");
            cameraAnimation.Play("camClip");

            // The FOV change and camera blend start only after this frame ends, once the clip has
            // begun playing.
            yield return new WaitForEndOfFrame();
            if (cutSceneData[i].fov > 0f + Util.EPSILON) {
                cmc.BlendFOV(cutSceneData[i].fov, cutSceneData[i].blendInDuration, true, null);
            }

            cmc.BlendInToAnimation(new SimpleTransform(cmc.transform), cutSceneData[i].blendInDuration);

            yield return StartCoroutine(WaitForAnimation(cameraAnimation));
        }

        FadeCharactersIn();
        cmc.BlendFOV(cmc.GetBaseFOV(), blendOutDuration, true, null);

        isDone = true;
    }
    /// <summary>
    /// Checks the BattleChar's animator first, then an Animator on the target itself; with neither
    /// it logs an error and reports not mirrored.
    /// </summary>
    private bool IsMirrored(Transform target) {
        // Determine if we're mirrored
        BattleChar battleChar = target.GetComponent<BattleChar>();

        if (battleChar != null) {
            return battleChar.GetAnimator().transform.localScale.z < 0;
        }
        
        Animator animTargetAnimator = target.GetComponent<Animator>();

        if (animTargetAnimator != null) {
            return animTargetAnimator.transform.localScale.z < 0;
        }

        Debug.LogError(string.Format("{0}.CutScene2.IsMirrored: Target {1} does not have an animator or battleChar.", gameObject.name, target.name));
        return false;
    }
    
    private Transform GetAttachedTransform(CutSceneData csd) {
        if (csd.attachTo == AttachType.Character) {
            return charTransform;
        } else if (csd.attachTo == AttachType.Target) {
            return targetTransform;
        }
        
        return null;
    }

    /// <summary>
    /// Yields at least one frame before testing isPlaying, then returns on the first frame the
    /// animation has stopped.
    /// </summary>
    private IEnumerator WaitForAnimation(Animation animation) {
        do {
            yield return null;
        } while(animation.isPlaying);
    }

    /// <summary>
    /// If destroyed before finishing, reverses the character fades and blends back to the base FOV.
    /// </summary>
    private void OnDestroy() {
        if (!isDone) {
            FadeCharactersIn();
            CameraMovementController.Get().BlendFOV(CameraMovementController.Get().GetBaseFOV(), blendOutDuration, true, null);
        }
    }
}
