/*
 * Picks random characters from the static character data once a start delay runs out, and moves
 * them through a repeating cycle driven by animation curves for position, scale and a shader blend
 * value. The three parade objects are offset from each other by a third of m_Period.
 * SetUpCharacter builds each display copy: it strips scripts and non-skinned renderers and puts
 * m_Material on every slot, carrying the original textures and values across. When
 * m_SpinsUntilReveal is positive, a fourth character is built with its original materials kept.
 * After that many cycles the parade objects stop at cycle position zero. The fourth object then
 * moves to mid-cycle, fades in through "_RevealDelta" and finally gets its original materials
 * back.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using Spine.Unity;

public class CharacterRotationBehaviour : MonoBehaviour {
    /// <summary>
    /// Seconds for one full cycle; a cycle position is the elapsed time divided by this value.
    /// </summary>
    public float m_Period = 30.0f;

    public AnimationCurve m_XCurve = new AnimationCurve();
    public float m_XCurveScale = 5.0f;
    public AnimationCurve m_YCurve = new AnimationCurve();
    public float m_YCurveScale = 5.0f;
    public AnimationCurve m_ZCurve = new AnimationCurve();
    public float m_ZCurveScale = 5.0f;
    /// <summary>
    /// Maps cycle position to the "_Delta" shader value set on every material that has it.
    /// </summary>
    public AnimationCurve m_BlendInCurve = new AnimationCurve();

    public AnimationCurve m_ObjectScale = new AnimationCurve();
    /// <summary>
    /// Upper bound on uniform scale, before the height limit in UpdateObject reduces it.
    /// </summary>
    public float m_MaxScale = 8;

    /// <summary>
    /// Seconds over which "_RevealDelta" ramps from 0 to 1 on the reveal object.
    /// </summary>
    public float m_RevealTime = 3.0f;
    public Material m_Material;

    /// <summary>
    /// Counted down in Update; characters are loaded only once it reaches zero.
    /// </summary>
    public float m_StartTimer = 0.0f;

    /// <summary>
    /// Number of whole cycles before the reveal; zero or less disables the reveal entirely.
    /// </summary>
    public int m_SpinsUntilReveal = 0;
    /// <summary>
    /// An empty array means Initialize has not run yet; Update checks this.
    /// </summary>
    private Transform[] mObjects = new Transform[0];
    private Transform mRevealObject;
    private float mTimer;
    private float mRevealTimer;

    /// <summary>
    /// Original materials of the reveal character, in renderer then slot order; Update consumes
    /// them in that same order.
    /// </summary>
    private List<Material> mRevealMaterials = new List<Material>();

    /// <summary>
    /// Tries classes starting at classIndex and wrapping around, skipping any whose asset fails to
    /// load. It advances classIndex by one when it succeeds and returns null if no class loads.
    /// </summary>
    private Transform SetUpCharacter(List<GSCharacter> classList, ref int classIndex, List<Material> oldMats = null) {
        for (int i = 0; i < classList.Count; i++) {
            // The modulo keeps an ever-growing classIndex in range; with 5 classes, classIndex 4
            // and i 2 this picks entry 1.
            GSCharacter classSelected = classList[(classIndex + i) % classList.Count];
            GameObject newClass = Singleton<ABM>.Instance.loadAsset<GameObject>(classSelected.resourceName);
            if (newClass == null)
                continue;

            classIndex++;

            Transform retVal = GameObject.Instantiate(newClass).transform;
            retVal.parent = transform;
            retVal.localPosition = Vector3.zero;
            // Every script on the copy is removed, so it only shows the model and runs none of its
            // own logic.
            MonoBehaviour[] behaviours = retVal.GetComponentsInChildren<MonoBehaviour>();
            foreach (var behaviour in behaviours) {
                Destroy(behaviour);
            }
            Renderer[] renderers = retVal.GetComponentsInChildren<Renderer>();
            List<Material> foundMaterials = new List<Material>(renderers.Length);
            foreach (Renderer renderer in renderers) {
                // Only renderers whose exact type is SkinnedMeshRenderer are kept; all others are
                // removed from the copy.
                if (renderer.GetType() != typeof(SkinnedMeshRenderer)) {
                    Destroy(renderer);
                    continue;
                }
                // The originals are captured before replacement so their textures and values can
                // be copied onto the new slots below.
                Material[] oldMaterials = renderer.materials;
                Material[] newMats = new Material[renderer.materials.Length];
                for (int j = 0; j < newMats.Length; ++j) {
                    newMats[j] = m_Material;
                }
                renderer.materials = newMats;
                for (int j = 0; j < renderer.materials.Length; ++j)
                {
                    // A "_MainTex" property wins over "_MainTexture", which wins over the plain
                    // mainTexture.
                    Texture mainTex = oldMaterials[j].mainTexture;
                    if (oldMaterials[j].HasProperty("_MainTexture"))
                    {
                        mainTex = oldMaterials[j].GetTexture("_MainTexture");
                    }
                    if (oldMaterials[j].HasProperty("_MainTex"))
                    {
                        mainTex = oldMaterials[j].GetTexture("_MainTex");
                    }
                    renderer.materials[j].SetTexture("_MainTex", mainTex);
                    renderer.materials[j].color = oldMaterials[j].color;
                    renderer.materials[j].SetFloat("_Smoothness", oldMaterials[j].GetFloat("_Smoothness"));
                    renderer.materials[j].SetFloat("_Metallicity", oldMaterials[j].GetFloat("_Metallicity"));
                    renderer.materials[j].SetFloat("_Wrap", oldMaterials[j].GetFloat("_Wrap"));
                }
                // Appended per renderer in slot order, which is the order the reveal restore in
                // Update slices them back out.
                foundMaterials.AddRange(oldMaterials);
            }
            if (oldMats != null) {
                oldMats.AddRange(foundMaterials);
            }
            return retVal;
        }
        return null;
    }

    /// <summary>
    /// Destroys any earlier display objects, shuffles the class list by random sort keys, and then
    /// takes consecutive classes from a random start index.
    /// </summary>
    private void Initialize() {
        for (int i = 0; i < mObjects.Length; i++) {
            if (mObjects[i] != null) {
                Destroy(mObjects[i].gameObject);
            }
        }

        List<GSCharacter> classList = new List<GSCharacter>(GSStaticData<GSCharacter>.data.Values);
        classList = classList.OrderBy(x => UnityEngine.Random.value).ToList();

        int classIndex = UnityEngine.Random.Range(0, classList.Count);
        mObjects = new Transform[3];
        for (int i = 0; i < mObjects.Length; i ++) {
            mObjects[i] = SetUpCharacter(classList, ref classIndex);
        }
        if (m_SpinsUntilReveal > 0)
        {
            // The reveal character is built after the three parade objects, so it comes from the
            // next class index.
            mRevealObject = SetUpCharacter(classList, ref classIndex, mRevealMaterials);
        }
    }

    /// <summary>
    /// Places obj for a cycle position delta in 0..1. Position comes from the three curves and yaw
    /// turns from 15 to -90 degrees. Scale is limited so the model is at most 40 units tall.
    /// </summary>
    void UpdateObject(Transform obj, float delta) {
        obj.localPosition = new Vector3(m_XCurveScale * m_XCurve.Evaluate(delta), m_YCurveScale * m_YCurve.Evaluate(delta),
                            m_ZCurveScale * m_ZCurve.Evaluate(delta));
        obj.transform.localRotation = Quaternion.Lerp(Quaternion.Euler(15 * Vector3.up), Quaternion.Euler(-90 * Vector3.up), delta);
        float maxEvaluation = 0;
        foreach (Renderer render in obj.GetComponentsInChildren<Renderer>()) {
            Bounds mBounds = render.bounds;
            // Height of the renderer's top above the pivot divided by the current scale gives the
            // unscaled height. For example, a top 12 units up at scale 3 gives 4.
            float eval = (mBounds.max.y - obj.position.y);
            eval /= obj.localScale.y;
            if (eval > maxEvaluation) {
                maxEvaluation = eval;
            }
        }
        float scale = m_MaxScale;
        float maxHeight = 40f;
        // With m_MaxScale 8 and an unscaled height of 10, 80 exceeds 40, so the scale drops to 40
        // / 10 = 4.
        if (scale * maxEvaluation > maxHeight) {
            scale = maxHeight / maxEvaluation;
        }
        // The 0.1 floor keeps localScale.y non-zero, because the next call divides by it.
        obj.localScale = Mathf.Max(scale * m_ObjectScale.Evaluate(delta), 0.1f) * Vector3.one;
        Material[] materials = Core.Util.GetMaterials(obj.gameObject, true, true);
        foreach (Material mat in materials) {
            if (mat.HasProperty("_Delta")) {
                mat.SetFloat("_Delta", m_BlendInCurve.Evaluate(delta));
            }
        }
    }

    void Update() {
        // Until initialization the delay counts down; once Initialize has filled mObjects this
        // branch is skipped.
        if (mObjects.Length == 0) {
            m_StartTimer -= Time.deltaTime;
            if (m_StartTimer > 0.0f) {
                // Wait until time is done to start cycling
                return;
            }
            Initialize();
        }
        float lastTimer = mTimer;
        mTimer += Time.deltaTime;
        // With three objects each is offset by a third of a cycle.
        float offset = (1.0f / mObjects.Length);

        for (int i = 0; i < mObjects.Length; i++) {
            // Whole cycles completed plus a fraction. With a period of 30 and mTimer 10, objects
            // 0, 1 and 2 get -1/3, 0 and 1/3, so the last object enters first and the others
            // follow a third of a period apart.
            float objDelta = ((mTimer / m_Period) + (offset * (i + 1))) - 1.0f;
            float newTimer = Mathf.Repeat(Mathf.Max(objDelta, 0.0f), 1.0f);
            // Once past the reveal threshold the parade objects stay at cycle position zero.
            if (m_SpinsUntilReveal > 0 && objDelta > m_SpinsUntilReveal) {

                newTimer = 0.0f;
            }

            UpdateObject(mObjects[i], newTimer);
            var animator = mObjects[i].GetComponentInChildren<Animator>();
            if (animator != null) {

                float objLastDelta = ((lastTimer / m_Period) + (offset * (i + 1))) - 1.0f;
                float newLastTimer = Mathf.Repeat(Mathf.Max(objLastDelta, 0.0f), 1.0f);
                // A jump from above 0.9 to below 0.1 between frames means the object wrapped to a
                // new cycle, which sets "select".
                if (newLastTimer > 0.9f && newTimer < 0.1f) {
                    animator.SetBool("select", true);
                }
            }
        }

        // Because offset times the count is 1, this is simply the number of cycles elapsed,
        // matching the last parade object.
        float revealDelta = ((mTimer / m_Period) + (offset * mObjects.Length)) - 1.0f;
        float reveal = Mathf.Repeat(Mathf.Max(revealDelta, 0.0f), 1.0f);
        if (m_SpinsUntilReveal > 0 && revealDelta > m_SpinsUntilReveal) {
            // During the cycle after the threshold the reveal object moves from position 0 to 0.5,
            // and then it holds at 0.5.
            if (revealDelta > m_SpinsUntilReveal + 1) {
                UpdateObject(mRevealObject, 0.5f);
            } else {
                UpdateObject(mRevealObject, 0.5f * reveal);
            }

            // mRevealTimer is zero only on the first reveal frame, before it is incremented below,
            // so the buff animation bool is set once.
            if (Core.Util.Approximately(mRevealTimer, 0.0f))
            {
                var animator = mRevealObject.GetComponentInChildren<Animator>();
                if (animator != null)
                {
                    animator.SetBool(BattleChar.ANIMATOR_TRIGGER_GETBUFF, true);
                }
            }

            mRevealTimer += Time.deltaTime;
            if (mRevealTimer < m_RevealTime) {
                Material[] materials = Core.Util.GetMaterials(mRevealObject.gameObject, true, true);
                foreach (Material mat in materials) {
                    if (mat.HasProperty("_RevealDelta")) {
                        mat.SetFloat("_RevealDelta", Mathf.Clamp01(mRevealTimer / m_RevealTime));
                    }
                }
            } else if (mRevealMaterials.Count > 0) {
                // After m_RevealTime the saved originals are handed back per renderer, and the
                // consumed entries are removed, so this restore happens once.
                SkinnedMeshRenderer[] renderers = mRevealObject.GetComponentsInChildren<SkinnedMeshRenderer>();
                foreach (SkinnedMeshRenderer render in renderers) {
                    render.materials = mRevealMaterials.GetRange(0, render.materials.Length).ToArray();
                    mRevealMaterials.RemoveRange(0, render.materials.Length);
                }
            }
        }
        
    }
}
