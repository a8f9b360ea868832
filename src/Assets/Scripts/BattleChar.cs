/*
 * Drives a battle character's Animator through cached parameter hashes and tracks the body's
 * extent from its bone hierarchy to place helper transforms for overhead panels, camera targeting
 * and a camera-facing mid marker. Awake sets up renderers, child transforms, an enlarged input
 * collider and the sound group, then runs the same light, position and reposition steps that
 * LateUpdate repeats every frame. Update refreshes the per-frame bone bounds before LateUpdate
 * reads them, so that order must be kept. Fixed heights, from CalculateFixedDimensions or the
 * inspector, feed the size and height ratings, the fixed overhead and mid points and the billboard
 * offset.
 */
using UnityEngine;
using UnityEngine.Events;

using System;

using Core;
using DarkTonic.MasterAudio;

public class BattleChar : MonoBehaviour
{
  public static readonly float OVER_OVERHEADPANEL_OFFSET = 1.75f;

  /// <summary>
  /// Local-space light direction. UpdateLightVector negates x when flipped, turns it into world
  /// space and normalizes it before writing it to the materials.
  /// </summary>
  public static readonly Vector4 LIGHT_VECTOR = new Vector4(0.6f, 0.7f, 0.4f, 1.0f);

  /// <summary>
  /// GetSizeRating weights half the collider length by this ratio (0.65) and the total fixed height
  /// by the rest (0.35).
  /// </summary>
  public static readonly float SIZE_RATING_RATIO = 0.65f;
  public static readonly float SIZE_RATING_PIVOT = 1.85f;
  public static readonly float SIZE_RATING_SCALER = 0.75f;

  /// <summary>
  /// GetHeightRating maps a total fixed height of 2.0 to 0 and 4.5 to 1 with no clamping, so a
  /// total of 3.25 gives (3.25 - 2) / 2.5 = 0.5, shorter characters go negative and taller ones go
  /// above 1.
  /// </summary>
  public static readonly float HIGH_HEIGHT_PIVOT = 4.5f;
  public static readonly float LOW_HEIGHT_PIVOT = 2.0f;

  /// <summary>
  /// Hashed once so the setters below use the int overloads instead of hashing strings on every
  /// call.
  /// </summary>
  public static readonly int ANIMATOR_INT_ACTIONNUM    = Animator.StringToHash("actionNum");
  public static readonly int ANIMATOR_BOOL_DEAD        = Animator.StringToHash("dead");
  public static readonly int ANIMATOR_BOOL_CHARGINGUP  = Animator.StringToHash("chargingUp");
  public static readonly int ANIMATOR_TRIGGER_SELECT   = Animator.StringToHash("select");
  public static readonly int ANIMATOR_TRIGGER_ACTION   = Animator.StringToHash("action");
  public static readonly int ANIMATOR_TRIGGER_GETHIT   = Animator.StringToHash("getHit");
  public static readonly int ANIMATOR_TRIGGER_GETBUFF  = Animator.StringToHash("getBuff");
  public static readonly int ANIMATOR_TRIGGER_BOSSINTRO      = Animator.StringToHash("bossIntro");
  public static readonly int ANIMATOR_TRIGGER_EXITBOSSINTRO  = Animator.StringToHash("bossIntroExit");

  /// <summary>
  /// The input capsule is 1.5x the character collider's height, and its radius is 2.5x but capped
  /// at half that height so the capsule stays valid: radius 0.5 and height 2 give height 3 and
  /// radius min(1.25, 1.5) = 1.25.
  /// </summary>
  private static readonly float INPUT_COLLIDER_RADIUS_MULTIPLIER = 2.5f;
  private static readonly float INPUT_COLLIDER_HEIGHT_MULTIPLIER = 1.5f;

  /// <summary>
  /// Seconds the overhead point takes to blend between its bone-derived and fixed positions after
  /// the lock state changes.
  /// </summary>
  private static readonly float LOCK_UNLOCK_DURATION = 0.5f;

  /// <summary>
  /// Tried in order by FindRootBone, and the first name found under this transform wins.
  /// </summary>
  private static readonly string[] ROOT_BONE_NAMES = new string[]{
    "bn_SpB01",
    "spineBase_JNT",
    "bn_SpineBase02",
    "spineBase_ctrl_JNT",
    "bn_SpA01"
  };

  /// <summary>
  /// Short-name hashes of layer-0 states in which the overhead point is pulled to the fixed height
  /// instead of following the bones.
  /// </summary>
  private static readonly int[] LOCKED_STATE_NAME_HASHES = new int[]{
    Animator.StringToHash("passiveGetHit"),
    Animator.StringToHash("getHit"),
    Animator.StringToHash("death"),
    Animator.StringToHash("idleBreak"),
    Animator.StringToHash("idle"),
    Animator.StringToHash("chargingIdle"),
    Animator.StringToHash("buff")
  };

  /// <summary>
  /// Matched by instance ID in CalculateMinMax and left out of the bounds, though their children
  /// are still visited.
  /// </summary>
  [SerializeField]
  private Transform[] ignoredBones = new Transform[0];

  /// <summary>
  /// When true, bounds come from the bones every frame and CalculateFixedDimensions may overwrite
  /// the fixed heights. When false, the root bone position and the serialized heights are used as
  /// they are.
  /// </summary>
  public bool dynamicDimensions = true;
  public float fixedUpperHeight;
  public float fixedLowerHeight;

  public Transform mirrorableEffectsParent;
  public Transform midMarker;

  public float verticalMenuOffset;

  [SerializeField]
  private string soundGroupId = "character";

  [NonSerialized]
  public Camera characterCamera;
  [NonSerialized]
  public Transform overheadTransform;
  [NonSerialized]
  public Transform averageTransform;
  [NonSerialized]
  public Transform cameraFacingMidmarker;

  [NonSerialized]
  public CapsuleCollider   characterCollider;

  [NonSerialized]
  public CapsuleCollider   inputCollider;

  [NonSerialized]
  public float overheadOffset;

  /// <summary>
  /// Set by the first hit taken while dead and cleared whenever the dead flag changes, so only that
  /// first hit can start the end-of-battle punch.
  /// </summary>
  [NonSerialized]
  public bool recievedKillingHit;

  public Vector3 menuRotationOffset = Vector3.zero;

  public int safeActionNum = -1;

  private BattleCharacter   battleCharacter;

  private Animator          animator;
  private Transform         rootBone;

  private SkinnedMeshRenderer[] skinnedMeshRenders = new SkinnedMeshRenderer[0];

  private bool dimensionsCalculated;

  private bool flipped;

  /// <summary>
  /// Starts locked with the timer already at full duration, so the first frame shows the fixed
  /// overhead point without a blend.
  /// </summary>
  private bool positionLocked = true;
  private float lockUnlockTimer = LOCK_UNLOCK_DURATION;

  /// <summary>
  /// RepositionOverRoot sets both flags. The first LateUpdate afterwards only clears the wait flag,
  /// and the second one moves the transform using bounds from a later Update.
  /// </summary>
  private bool repositionOverRoot;
  private bool waitAFrameForReposition;

  private bool isHiding;
  private float hideTimer;
  private float hideDuration;

  /// <summary>
  /// Stays -1 until Awake resolves the _LightVector shader property.
  /// </summary>
  private int lightVectorID = -1;

  public Animator GetAnimator() {
    return this.animator;
  }

  public void SetAnimator(Animator animator) {
    this.animator = animator;
  }

  /// <summary>
  /// Reads layer 0 only. UpdatePosition compares this value against LOCKED_STATE_NAME_HASHES.
  /// </summary>
  public int GetAnimatorCurrentStateHash() {
    return this.animator.GetCurrentAnimatorStateInfo(0).shortNameHash;
  }

  public void SetAnimatorTriggerByHash(int hash) {
    this.animator.SetTrigger(hash);
  }
  public void SetAnimatorTriggerByName(string name) {
    this.animator.SetTrigger(name);
  }

  public void SetAnimatorActionNum(int actionNum)
  {
    this.animator.SetInteger(ANIMATOR_INT_ACTIONNUM, actionNum);
  }

  public bool IsAnimatorDead() {
    return this.animator.GetBool(ANIMATOR_BOOL_DEAD);
  }
  /// <summary>
  /// Acts only on a real change. Either transition clears recievedKillingHit so the next death's
  /// first hit can punch again.
  /// </summary>
  public void SetAnimatorDead(bool dead) {
    if (IsAnimatorDead() != dead) {
      Debug.Log(this.gameObject.name + " dead: " + dead);
      this.recievedKillingHit = false;
      this.animator.SetBool(ANIMATOR_BOOL_DEAD, dead);
    }
  }

  public bool IsAnimatorChargingUp() {
    return this.animator.GetBool(ANIMATOR_BOOL_CHARGINGUP);
  }
  public void SetAnimatorChargingUp(bool chargingUp) {
    this.animator.SetBool(ANIMATOR_BOOL_CHARGINGUP, chargingUp);
  }

  public void TriggerAnimatorSelect() {
    this.animator.SetTrigger(ANIMATOR_TRIGGER_SELECT);
  }
  public void TriggerAnimatorAction() {
    this.animator.SetTrigger(ANIMATOR_TRIGGER_ACTION);
  }
  /// <summary>
  /// While dead, the first hit can start the end-of-battle punch, but only if a BattleManager
  /// exists, no punch has happened yet, the current enemy group is dead and no group numbered one
  /// higher exists. The getHit trigger is set in every case, dead or not.
  /// </summary>
  public void TriggerAnimatorHit() {
    if (IsAnimatorDead()) {
      if (BattleManager.Instance() != null) {
        int group = BattleManager.Instance().currentGroup;
        if (!this.recievedKillingHit && !BattleManager.Instance().endOfBattlePunch && BattleManager.Instance().characterManager.isEnemyGroupDead(group) && !BattleManager.Instance().characterManager.doesEnemyGroupExist(group + 1)) {
          PerformEndOfBattlePunch();
        }
      }

      this.recievedKillingHit = true;
    }
    this.animator.SetTrigger(ANIMATOR_TRIGGER_GETHIT);
  }
  public void TriggerAnimatorBuff() {
    // Buffs are dropped once the character is dead.
    if (IsAnimatorDead()) { return; }
    this.animator.SetTrigger(ANIMATOR_TRIGGER_GETBUFF);
  }
  public void TriggerAnimatorIntro() {
    this.animator.SetTrigger(ANIMATOR_TRIGGER_BOSSINTRO);
  }
  public void TriggerAnimatorExitIntro() {
    this.animator.SetTrigger(ANIMATOR_TRIGGER_EXITBOSSINTRO);
  }

  /// <summary>
  /// Hides every skinned mesh. Update shows them again once the elapsed time exceeds duration or
  /// the dead flag is set, so a duration of 0 lasts until the next Update with a positive
  /// deltaTime.
  /// </summary>
  public void Vanish(float duration) {
    this.isHiding = true;
    this.hideTimer = 0.0f;
    this.hideDuration = duration;
    foreach (SkinnedMeshRenderer skinnedMeshRender in this.skinnedMeshRenders) {
      skinnedMeshRender.enabled = false;
    }
  }
  public bool IsHiding() {
    return this.isHiding;
  }

  public void RepositionOverRoot() {
    this.repositionOverRoot = true;
    this.waitAFrameForReposition = true;
    foreach (SkinnedMeshRenderer skinnedMeshRender in this.skinnedMeshRenders) {
      skinnedMeshRender.enabled = false;
    }
  }

  /// <summary>
  /// The collider centre's world height (scaled) acts as the base, and maxHeight adds half the
  /// collider's vertical extent. The heights are overwritten only when the bone-average y lies
  /// above the transform and below maxHeight. Example: position y 0, centre y 1, scale 1 and a
  /// Y-axis capsule of height 2 give a base of 1 and a max of 2, so an average of 1.2 yields upper
  /// 0.8 and lower 1.2. This reads averagePointThisFrame, so CalculateAndCacheDynamicDimensions has
  /// to run first.
  /// </summary>
  public void CalculateFixedDimensions() {
    if (this.animator == null || this.rootBone == null || this.characterCollider == null) { return; }

    if (this.dynamicDimensions) {
      float minHeight = this.transform.position.y + this.characterCollider.center.y * this.transform.localScale.y;
      float maxHeight = minHeight + GetColliderHeight()/2 * this.transform.localScale.y;

      float averageHeight = this.averagePointThisFrame.y;

      if (averageHeight < maxHeight) {
        if (this.transform.position.y < averageHeight) {
          this.fixedUpperHeight = maxHeight - averageHeight;
          this.fixedLowerHeight = averageHeight - this.transform.position.y;
        }
      }
    }

    this.dimensionsCalculated = true;
  }

  public void SetDropShadowActive(bool active) {
    Transform dropshadow = Util.FindChildIgnoreCase(transform, "shadow");
    if (dropshadow == null) {
      Debug.LogError(this.gameObject.name + ".BattleChar.SetDropShadowActive: Cannot find game object with name \"shadow\"(ignores case).");
      return;
    }

    dropshadow.gameObject.SetActive(active);
    // A small forward offset, mirrored when flipped, keeps the shadow on the same side of the body
    // after flipping.
    dropshadow.localPosition = Vector3.forward * 0.03f;
    if (this.flipped) {
      dropshadow.localPosition *= -1;
    }

    // Requires the shadow's parent to carry SnapToGround, which is set to follow the ground's tilt
    // on the "ground" layer.
    SnapToGround snapToGround = dropshadow.parent.GetComponent<SnapToGround>();
    snapToGround.snapRotation = false;
    snapToGround.matchGroundRotation = true;
    snapToGround.mask = LayerMask.GetMask("ground");
  }

  #region Flip
  /// <summary>
  /// Does nothing without an animator. It writes absolute rotation and scale values, so repeated
  /// calls leave the same result, and the flipped flag also mirrors the light vector and shadow
  /// offset.
  /// </summary>
  public void flip() {
    if (this.animator == null) {
      return;
    }

    this.flipped = true;

    if (this.mirrorableEffectsParent != null) {
      this.mirrorableEffectsParent.localScale = new Vector3(-1, 1, 1);
    }

    this.animator.transform.localEulerAngles = new Vector3(0, 180, 0);
    this.animator.transform.localScale = new Vector3(1, 1, -1);

    // Includes inactive child animators and skips the main one, which was already handled above.
    foreach (Animator animator in this.GetComponentsInChildren<Animator>(true)) {
      if (animator.GetInstanceID() == this.animator.GetInstanceID()) { continue; }

      animator.transform.localEulerAngles = new Vector3(0, 180, 0);
      animator.transform.localScale = new Vector3(1, 1, -1);
    }
  }

  public bool wasCharFlipped() {
    return this.flipped;
  }
  #endregion

  #region Dimensions
  public float GetSizeRating() {
    // Example: a Y-axis capsule of radius 0.5 (length 1) with fixed heights summing to 2 gives 0.5
    // * 0.65 + 2 * 0.35 = 1.025.
    return ((GetColliderLength() / 2) * SIZE_RATING_RATIO) + ((this.fixedLowerHeight + this.fixedUpperHeight) * (1.0f - SIZE_RATING_RATIO));
  }

  public float GetHeightRating() {
    return ((this.fixedLowerHeight + this.fixedUpperHeight) - LOW_HEIGHT_PIVOT) / (HIGH_HEIGHT_PIVOT - LOW_HEIGHT_PIVOT);
  }

  public Vector3 GetFixedOverheadPoint(float verticalOffset = 0.0f) {
    // Straight up in world space from the transform by the total fixed height, plus overheadOffset
    // and the caller's offset.
    return this.transform.position + (Vector3.up * (this.fixedLowerHeight + this.fixedUpperHeight + this.overheadOffset + verticalOffset));
  }

  public Vector3 GetFixedMidPoint(float verticalOffset = 0.0f) {
    return this.transform.position + (Vector3.up * (this.fixedLowerHeight + verticalOffset));
  }
  #endregion

  private void Awake()
  {
    this.lightVectorID = Shader.PropertyToID("_LightVector");

    foreach (var storage in this.gameObject.GetComponentsInChildren<RendererInfoStorage>())
    {
      storage.SetupShaders();
    }

    // These lookups must precede FindRootBone and the dimension calls, which return early when the
    // animator or collider is missing.
    this.animator = this.GetComponentInChildren<Animator>();
    this.characterCollider = this.GetComponent<CapsuleCollider>();

    this.skinnedMeshRenders = this.GetComponentsInChildren<SkinnedMeshRenderer>();

    for (int i = 0; i < this.skinnedMeshRenders.Length; ++i) {
      this.skinnedMeshRenders[i].receiveShadows = false;
    }

    this.overheadTransform = new GameObject("OverheadTransform").transform;
    this.overheadTransform.SetParent(this.transform);

    this.overheadTransform.localPosition = Vector3.zero;
    this.overheadTransform.localRotation = Quaternion.identity;

    this.averageTransform = new GameObject("AverageTransform").transform;
    this.averageTransform.SetParent(this.transform);

    this.averageTransform.localPosition = Vector3.zero;
    this.averageTransform.localRotation = Quaternion.identity;

    this.cameraFacingMidmarker = new GameObject("CameraFacingMidmarker").transform;
    this.cameraFacingMidmarker.SetParent(this.transform);

    this.cameraFacingMidmarker.localPosition = Vector3.zero;
    this.cameraFacingMidmarker.localRotation = Quaternion.identity;

    FindRootBone();

    // Dynamic bounds are computed before fixed dimensions because CalculateFixedDimensions reads
    // averagePointThisFrame.
    CalculateAndCacheDynamicDimensions();
    CalculateFixedDimensions();
    UpdatePosition();

    if (this.characterCollider != null) {
      float height = this.characterCollider.height * INPUT_COLLIDER_HEIGHT_MULTIPLIER;
      float radius = Mathf.Min(this.characterCollider.radius * INPUT_COLLIDER_RADIUS_MULTIPLIER, height * 0.5f);

      this.inputCollider = new GameObject("InputCollider").AddComponent<CapsuleCollider>();
      this.inputCollider.transform.SetParent(this.transform);

      this.inputCollider.transform.localPosition = Vector3.zero;
      this.inputCollider.transform.localRotation = Quaternion.identity;

      this.inputCollider.center = this.characterCollider.center;
      this.inputCollider.radius = radius;
      this.inputCollider.height = height;

      this.inputCollider.gameObject.layer = this.gameObject.layer;
      this.inputCollider.direction = this.characterCollider.direction;

      var billboard             = this.cameraFacingMidmarker.gameObject.AddComponent<Billboard>();
      billboard.m_Origin        = this.transform;
      billboard.m_DistanceFromOrigin  = this.characterCollider.radius * 2.0f;
      // The billboard offset uses fixedLowerHeight, so it must be set after
      // CalculateFixedDimensions. Both the input collider and the billboard exist only when a
      // character collider does.
      billboard.m_OffsetFromOrigin    = new Vector3(0.0f, this.fixedLowerHeight, 0.0f);
    }


    // Loaded under soundGroupId, and OnDestroy unloads the same id.
    AudioManager.Instance.LoadSoundGroup(this.soundGroupId, this.GetComponentInChildren<DynamicSoundGroupCreator>(), this.GetComponent<ActionStateHandler>());

    UpdateLightVector();
    UpdatePosition();
    PerformReposition();
  }

  void OnDestroy()
  {
    if (AudioManager.Instance != null)
      AudioManager.Instance.UnloadSoundGroup(this.soundGroupId);
  }

  private void Update()
  {
    if (this.isHiding)
    {
      this.hideTimer += Time.deltaTime;
      if (this.hideTimer > this.hideDuration || this.animator.GetBool(ANIMATOR_BOOL_DEAD))
      {
        this.isHiding = false;

        foreach (SkinnedMeshRenderer skinnedMeshRender in this.skinnedMeshRenders)
        {
          skinnedMeshRender.enabled = true;
        }
      }
    }

    // Refreshes the bounds here so LateUpdate's UpdatePosition and PerformReposition read this
    // frame's pose.
    CalculateAndCacheDynamicDimensions();
  }
  private void LateUpdate()
  {
    UpdateLightVector();
    UpdatePosition();
    PerformReposition();
  }

  /// <summary>
  /// Leaves rootBone null if no name matches, which makes the dimension and position methods return
  /// early.
  /// </summary>
  private void FindRootBone() {
    foreach (string s in ROOT_BONE_NAMES) {
      this.rootBone = Util.FindChildIgnoreCase(this.transform, s);
      if (this.rootBone != null) {
        break;
      }
    }
  }

  private float GetColliderLength() {
    // CapsuleCollider direction 1 is the Y axis. For an upright capsule the horizontal length is
    // the diameter and the vertical size is the height, and the roles swap for the other axes.
    if (this.characterCollider.direction == 1) {
      return this.characterCollider.radius * 2;
    }
    else {
      return this.characterCollider.height;
    }
  }
  private float GetColliderHeight() {
    if (this.characterCollider.direction == 1) {
      return this.characterCollider.height;
    }
    else {
      return this.characterCollider.radius * 2;
    }
  }

  /// <summary>
  /// The target point is the bone average, or its midpoint with the root bone, flattened to this
  /// transform's y. localPosition is set to the negated local-space offset of that point, and the
  /// collider centre is shifted the opposite way so the collider keeps its place. The meshes then
  /// show again.
  /// </summary>
  private void PerformReposition()
  {
    if (this.repositionOverRoot) {
      if (!this.waitAFrameForReposition) {
        Vector3 averagePoint = this.averagePointThisFrame;
        averagePoint.y       = this.transform.position.y;

        if (this.rootBone == null) {
          this.transform.localPosition = -this.transform.InverseTransformPoint(averagePoint);
          this.characterCollider.center += -this.transform.localPosition;
        }
        else {
          Vector3 rootpoint = this.rootBone.position;
          rootpoint.y       = this.transform.position.y;

          this.transform.localPosition = -this.transform.InverseTransformPoint((averagePoint + rootpoint) / 2.0f);
          this.characterCollider.center += -this.transform.localPosition;
        }

        this.repositionOverRoot = false;
        foreach (SkinnedMeshRenderer skinnedMeshRender in this.skinnedMeshRenders) {
          skinnedMeshRender.enabled = true;
        }
      }

      this.waitAFrameForReposition = false;
    }
  }

  private void PerformEndOfBattlePunch()
  {
    if (this.battleCharacter == null) { this.battleCharacter = this.GetComponent<BattleCharacter>(); }
    // Only a non-hero character whose character data is already dead slows time and has the camera
    // punch and look at its average transform.
    if (this.battleCharacter != null && !this.battleCharacter.isHeroTeam && this.battleCharacter.character.isDead) {
      TimeScaleFX.SpawnTimeScaleFX(0.15f, 0.4f, true);

      var localOffset = Vector3.up * this.fixedUpperHeight * 0.0f;

      CameraMovementController.Get().StartPunch(this.averageTransform.position + localOffset, 32.0f, 0.05f, 0.3f);
      CameraMovementController.Get().StartLookAt(this.averageTransform, localOffset, 0.35f, 0.05f);
    }
  }

  /// <summary>
  /// Per-frame bounds are written by CalculateAndCacheDynamicDimensions and read by UpdatePosition,
  /// PerformReposition and CalculateFixedDimensions.
  /// </summary>
  private Vector3 averagePointThisFrame = Vector3.zero;
  private float upperHeightThisFrame;
  private float lowerHeightThisFrame;

  private void UpdateLightVector()
  {
    var lightVectors = LIGHT_VECTOR;

    if (this.flipped)
    {
      lightVectors.x *= -1.0f;
    }

    // MultiplyVector ignores translation, and the cast back leaves w at 0, so the normalization
    // covers the direction only.
    lightVectors = (Vector4)(this.transform.localToWorldMatrix.MultiplyVector(lightVectors));
    lightVectors.Normalize();

    foreach (SkinnedMeshRenderer sMR in this.skinnedMeshRenders)
    {
      // Renderer.materials gives per-renderer instances, so each character gets its own light
      // vector.
      foreach (Material material in sMR.materials)
      {
        if (material.HasProperty(this.lightVectorID))
          material.SetVector(this.lightVectorID, lightVectors);
      }
    }
  }

  private void UpdatePosition() {
    if (this.animator == null || this.rootBone == null || this.characterCollider == null) {
      return;
    }

    bool foundLockedState = false;
    for (int i = 0; i < LOCKED_STATE_NAME_HASHES.Length; ++i) {
      if (GetAnimatorCurrentStateHash() == LOCKED_STATE_NAME_HASHES[i]) {
        foundLockedState = true;
        break;
      }
    }

    // A state change restarts the timer, and the timer then climbs to LOCK_UNLOCK_DURATION and
    // stops.
    if (foundLockedState != this.positionLocked) {
      this.positionLocked  = foundLockedState;
      this.lockUnlockTimer = 0.0f;
    }

    if (this.lockUnlockTimer < LOCK_UNLOCK_DURATION) {
      this.lockUnlockTimer += Time.deltaTime;
    }

    Vector3 fixedOverheadPoint = this.GetFixedOverheadPoint();
    Vector3 overheadPoint = this.averagePointThisFrame + Vector3.up * (this.upperHeightThisFrame + this.overheadOffset);

    // Each branch blends from the old target toward the new one. For example, 0.25 s after
    // becoming locked the point sits halfway between the bone-derived and fixed overhead points.
    if (this.positionLocked) {
      this.overheadTransform.position = Vector3.Lerp(overheadPoint, fixedOverheadPoint, Mathf.Clamp01(this.lockUnlockTimer / LOCK_UNLOCK_DURATION));
    }
    else {
      this.overheadTransform.position = Vector3.Lerp(fixedOverheadPoint, overheadPoint, Mathf.Clamp01(this.lockUnlockTimer / LOCK_UNLOCK_DURATION));
    }

    // Keeps the transform's x and z and takes the bone-average height, which gives the camera a
    // body-centre target.
    this.averageTransform.position = new Vector3(this.transform.position.x, this.averagePointThisFrame.y, this.transform.position.z);
  }

  private void CalculateAndCacheDynamicDimensions()
  {
    if (this.animator == null || this.rootBone == null || this.characterCollider == null)
    {
      return;
    }

    if (this.dynamicDimensions == false)
    {
      this.averagePointThisFrame = this.rootBone.position;
      this.upperHeightThisFrame = this.fixedUpperHeight;
      this.lowerHeightThisFrame = this.fixedLowerHeight;
    }
    else
    {
      // Starting at the float extremes lets the first visited bone set both bounds. Only
      // descendants of the root contribute, not the root itself.
      var min = float.MaxValue * Vector3.one;
      var max = float.MinValue * Vector3.one;
      CalculateMinMax(this.rootBone, ref min, ref max, this.ignoredBones);

      this.averagePointThisFrame = Vector3.Lerp(min, max, 0.5f);
      // Both heights are floored at the fixed values. Bones spanning y 0.2 to 1.8 with the
      // transform at y 0 give an average y of 1.0, upper max(0.8, fixedUpper) and lower max(1.0,
      // fixedLower).
      this.upperHeightThisFrame = Mathf.Max(max.y - this.averagePointThisFrame.y, this.fixedUpperHeight);
      this.lowerHeightThisFrame = Mathf.Max(this.averagePointThisFrame.y - this.transform.position.y, this.fixedLowerHeight);
    }
  }

  /// <summary>
  /// Depth-first over every descendant, widening min and max per axis with world positions.
  /// </summary>
  private void CalculateMinMax(Transform t, ref Vector3 min, ref Vector3 max, Transform[] ignoredTransforms = null)
  {
    if (t == null) { return; }

    foreach (Transform tt in t) {
      bool invalid = false;
      foreach (Transform ignoredT in ignoredBones) {
        if (ignoredT.GetInstanceID() == tt.GetInstanceID()) {
          invalid = true;
          break;
        }
      }

      if (!invalid) {
        max = Vector3.Max(max, tt.position);
        min = Vector3.Min(min, tt.position);
      }

      CalculateMinMax(tt, ref min, ref max, ignoredTransforms);
    }
  }

  private void OnDrawGizmos() {
    // In edit mode this fetches components lazily and recomputes the dimensions so the gizmo
    // follows the current pose. In play mode it uses the runtime values.
    if (!Application.isPlaying) {
      if (this.animator == null) {
        this.animator = this.GetComponentInChildren<Animator>();
      }

      if (this.characterCollider == null) {
        this.characterCollider = this.GetComponent<CapsuleCollider>();
      }

      if (this.rootBone == null) {
        FindRootBone();
      }

      CalculateAndCacheDynamicDimensions();
      CalculateFixedDimensions();
    }

    Gizmos.color = Color.blue;
    if (this.characterCollider != null) {
      // A flat blue slab at the fixed mid point, as wide as the collider's diameter and as deep as
      // its length.
      Gizmos.DrawCube(this.GetFixedMidPoint(), new Vector3(this.characterCollider.radius * 2, 0.15f, GetColliderLength()));
    }
  }
}
