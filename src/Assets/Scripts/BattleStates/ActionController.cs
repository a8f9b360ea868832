/* ActionController
 * Desc: This class handles the playing out of character actions. It goes through a list of
 *       individual changes that takes place on each character. For example, a simple
 *       sword swing could involve the following (In this order):
 *       
 *       Attacker       Defender
 *       moves forward  none
 *       None           gets hit
 *       moves back     none
 *       stop           none
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Core;

public class ActionController : MonoBehaviour
{
	/*---------------------------------------------------------------------*
	 * Custom Types / Classes
	 *--------------------------------------------------------------------*/
	public enum IntroType { Walk, ActionIn, None }
	/// <summary>
	/// PreActionIn launches the cutscene in startAction before any movement. PostActionIn launches
	/// it after the rotations in each path.
	/// </summary>
	public enum TimingOptions { PreActionIn, PostActionIn }

	[System.Serializable]
	public class ActionDelays
	{
		public float preActionDelay;
		public float delayAfterGetHit;
		public float additionalEndOfActionDelay;
		public float randomGroupHitDelay;
	}

	[System.Serializable]
	public class ActionProjectileData
	{
		public ActionProjectile projectile;
		public float projectileDelay;
		public float projectileSpeed;
		public float projectileArc;
		public string originBone;
		public string destinationBone;
		public bool targetMidMarker;

		[System.NonSerialized]
		public int targetIndex = 0;
	}

	[System.Serializable]
	public class ActionSetup
	{
		public bool individualTargetActions;
		public bool multipleRandomProjectileTargets;

		public int charSkillNum;
		public IntroType movementType;
		public float walkSpeed;

		public float distanceToTarget;
		public float percentTargetRadius = 0.25f; // percentage of the target radius to add to the distance to target. 1.0 equals the target radius.

		public ActionMovement actionIn;
		public ActionMovement actionOut;

		/* True if this action controller's character can rotate */
		public bool canAttackerRotate = false;
		/* True if character rotates when attacked */
		public bool canTargetRotate = false;

		public getHitTriggerType getHitTrigger;
	}

	[System.Serializable]
	public class ActionMovement
	{
		// The trigger that will start this movement
		public string triggerName;

		// How long to wait after the trigger has activated
		public float startTime;

		// How long the transition should take
		public float movementTime;

		// How long to wait once the movement is finished
		public float endTime;
	}

	[System.Serializable]
	public class ActionAddons
	{
		public ActionSingleAddon[] introAddons;
		public ActionSingleAddon[] getHitAddons;
		public ActionSingleAddon[] otherAddons;

		public CutScene2 cutScene;
		public TimingOptions cutSceneTiming;
		public bool cutSceneRotationFixed;
	}

	[System.Serializable]
	public class ActionSingleAddon
	{
		public ActionBasicAddon addon;
		public float delay;
	}

	/*---------------------------------------------------------------------*
	 * Inspector variables
	 *--------------------------------------------------------------------*/
	public bool autoStart;

	// actions
	public ActionSetup actionSetup;
	public ActionAddons addons;
	public ActionProjectileData[] projectileSettings;
	public ActionDelays delays;

	public List<EffectProcessor> processors;
	public EffectProcessor casterProcessor;

	/*---------------------------------------------------------------------*
	 * Public variables
	 *--------------------------------------------------------------------*/
	/* char triggering the action */
	[System.NonSerialized]
	public GameObject character;

	/* target of the action, used by effect processors to add the effects to these chars when the getHitDelay finishes */
	[System.NonSerialized]
	public List<GameObject> targetChars = new List<GameObject>();

	/* This will be null unless there is an override for this action */
	[System.NonSerialized]
	public ACOverride acOverride = null;
	[System.NonSerialized]
	public bool playCutScene = true;

	/*---------------------------------------------------------------------*
	 * Private variables
	 *--------------------------------------------------------------------*/
	/* used to store the attacker's original position when he walks/jumps towards the target */
	private Vector3 startingCharPosition;
	private Quaternion startingCharRotation;
	/// <summary>
	/// Holds one rotation per target, in the same order as targetChars.
	/// </summary>
	private List<Quaternion> startingTargetRotations;

	/*
	 * used to tell the battle system if the action is done so it can
	 * go to the next character.
	 */
	private bool actionFinished = false;
	private bool cutsceneFinished = false;
	private bool cutsceneStarted = false;
	private bool overrideFinished = false;
	private CutScene2 activeCutScene = null;
	private string actionName = string.Empty;

	private bool isInitialized = false;
	private int waitingForHits = 0;

	private BattleChar battleChar;

	public bool IsFinished()
	{
		return actionFinished;
	}

	/*---------------------------------------------------------------------*
	 * Initialization
	 *--------------------------------------------------------------------*/
	/* Use this for initialization gets called inside of BattleManager */
	public IEnumerator Start()
	{
		Initialize();

		if (autoStart)
		{
			yield return StartCoroutine(startAction());
			// After an auto-started action, waits a further 0.3 s before Start returns.
			yield return new WaitForSeconds(0.3f);
		}
	}

	public IEnumerator startAction()
	{
		Initialize();

		battleChar = character.GetComponent<BattleChar>();

		ActionStateHandler.StartingAction(character, targetChars);

		// With no attacker or no targets, both flags are set so Update can destroy the controller
		// once any override is complete.
		if(character == null || targetChars == null || targetChars.Count == 0) {
			cutsceneFinished = true;
			actionFinished = true;
			yield break;
		}

		if(acOverride != null)
		{
			// An override replaces the cutscene, so none is launched for this action.
			playCutScene = false;
		}

		//for now, can only scale distanceToTarget by z, since that is the direction that the entity is going to move to attack
		actionSetup.distanceToTarget *= character.transform.localScale.z;

		Collider c = targetChars[0].GetComponent<Collider>();
		if(c != null) {
			actionSetup.distanceToTarget += actionSetup.percentTargetRadius * c.bounds.extents.x;
		}
		//add in case enemy has a reeeeealy big hitbox

		/* Keep track of the attacker's original position and rotation */
		startingCharPosition = character.transform.position;
		startingCharRotation = character.transform.rotation;

		/*
		 * Keep track of the target's rotation so that if they have to rotate to face the 
		 * attacker, they can rotate back to their original rotation afterwards
		 */
		startingTargetRotations = new List<Quaternion>();
		for(int i = 0; i < targetChars.Count; i++) {
			startingTargetRotations.Add(targetChars[i].transform.rotation);
		}

		ActionStateHandler.ActionEvent(character, targetChars[0], actionName, ActionStateHandler.ActionEvents.StartActionEvent);

		// play the action override script
		if(acOverride != null)
		{
			yield return StartCoroutine(acOverride.startAction(0));
		}

		// add the cut scene
		if(addons.cutSceneTiming == TimingOptions.PreActionIn)
		{
			launchCutScene(addons.cutScene, addons.cutSceneRotationFixed);
		}

		// add the action controller's intro addons here
		foreach(ActionSingleAddon aIntroAddon in addons.introAddons)
		{
			// Intro addons always attach to the attacker, whatever their castOn setting.
			StartCoroutine(addBasicAddon(aIntroAddon.addon, aIntroAddon.delay, character.transform));
		}

		if(actionSetup.individualTargetActions)
		{
			yield return StartCoroutine(doIndividualActions());
		}
		else if(projectileSettings.Length > 0)
		{
			yield return StartCoroutine(doGroupProjectileAction());
		}
		else // individualTargetAction = false, and no projectile attack
		{
			yield return StartCoroutine(doGroupAction());
		}
		if(actionSetup.movementType == IntroType.Walk) {
			yield return StartCoroutine(walk(startingCharPosition));
		}
		else if(actionSetup.movementType == IntroType.ActionIn) {
			// move back to where the character started
			yield return StartCoroutine(startActionOut(startingCharPosition));
		}

		// rotate everyone back to their original rotation
		yield return StartCoroutine(rotateToOriginalPositions());

		// The end delay only starts after the override has finished its own playback.
		while(acOverride != null && !acOverride.isOverrideCompleted())
			yield return null;

		// Waits shorter than the epsilon are skipped throughout, so a zero delay costs no frame.
		if(delays.additionalEndOfActionDelay > Util.SUPER_LOW_PRECISION_EPSILON)
		{
			yield return new WaitForSeconds(delays.additionalEndOfActionDelay);
		}
		actionFinished = true;
	}

	public void launchCutScene(CutScene2 cutscenePrefab, bool cutSceneRotationFixed)
	{
		cutsceneStarted = true;

		// add the cut scene
		if(cutscenePrefab != null && activeCutScene == null && playCutScene == true)
		{
			activeCutScene = (CutScene2) Instantiate(cutscenePrefab);

			/* Keep track of the characters that should not move durring the action in */
			activeCutScene.involvedCharacters.Add(character);
			activeCutScene.involvedCharacters.AddRange(targetChars);
			if(acOverride != null)
			{
				activeCutScene.involvedCharacters.Add(acOverride.character);
			}

			activeCutScene.charTransform = character.transform;
			activeCutScene.targetTransform = targetChars[0].transform;

			if(cutSceneRotationFixed)
			{
				activeCutScene.fixedRotation = startingCharRotation;
			}
			else
			{
				// Faces from the attacker's starting position toward the first target, so the
				// rotation does not depend on where the walk or jump ended.
				activeCutScene.fixedRotation = Quaternion.LookRotation((targetChars[0].transform.position - startingCharPosition).normalized);
			}

			activeCutScene.startCutScene();
		}
	}

	private void Initialize()
	{
		if(!isInitialized)
		{
			// The object name must split into exactly two parts on '_'. For example,
			// "AC_Slash(Clone)" gives "Slash". Otherwise an error is logged and actionName stays
			// empty.
			string[] strSplit = gameObject.name.Split('_');
			if(strSplit.Length == 2)
			{
				actionName = strSplit[1];

				// is needed for the ui, for quick order for sp actions.
				actionName = actionName.Replace("(Clone)", string.Empty);
				actionName = actionName.Trim();
			}
			else
			{
				Debug.LogError(gameObject.name + "." + GetType().Name + ".Start(): ActionController name is not valid.");
			}
			isInitialized = true;
		}
	}

	/*---------------------------------------------------------------------*
	 * Core functions
	 *--------------------------------------------------------------------*/
	private void Update()
	{
		if (battleChar == null)
			return;
		if(cutsceneStarted == true && cutsceneFinished == false)
		{
			// A cutscene counts as done when none was instantiated or it reports isDone, but never
			// while the camera is animating. Every path through startAction either calls
			// launchCutScene or sets cutsceneFinished itself. Without one of them the controller
			// is never destroyed.
			if(activeCutScene == null || activeCutScene.isDone == true)
			{
				/* cutscenes should not override camera animation */
				if(!CameraMovementController.Get().IsInAnimation())
					cutsceneFinished = true;
			}
		}

		if(overrideFinished == false)
		{
			if(acOverride == null || acOverride.isOverrideCompleted() == true)
			{
				overrideFinished = true;
			}
		}

		if(actionFinished == true && cutsceneFinished == true && overrideFinished == true)
		{
			if (waitingForHits > 0)
			{
				Debug.LogError(string.Format("{0}.ActionController.Update: Delay on {1} hit(s) is set such that the action ends before the all hits are delivered. Increase duration of action or reduce hit delay.", name, waitingForHits));
			}
			battleChar.SetAnimatorActionNum(0);
			ActionStateHandler.EndingAction(character);
			// Destroying the object ends every coroutine this component started, including hits
			// and projectiles still in flight.
			Destroy(gameObject);
			if(acOverride != null)
			{
				Destroy(acOverride.gameObject);
			}
		}
	}

	/* This action controller will do different things to each target one by one */
	private IEnumerator doIndividualAction(int i) {
		// play the intro animation
		if(actionSetup.movementType == IntroType.Walk) {
			yield return StartCoroutine(walk(getActionPosition(targetChars[i])));
		}
		else if(actionSetup.movementType == IntroType.ActionIn) {
			// jump towards the target position
			yield return StartCoroutine(jump(getActionPosition(targetChars[i])));
		}

		/* Pre Rotation Override */
		if(acOverride != null)
		{
			yield return StartCoroutine(acOverride.preRotate(i));
		}

		// An override can only switch rotation off, never on. Because it writes into actionSetup,
		// the change carries over to the later targets of the same action.
		if(acOverride != null)
		{
			if(actionSetup.canAttackerRotate)
			{
				actionSetup.canAttackerRotate = acOverride.canAttackerRotate();
			}
			if(actionSetup.canTargetRotate)
			{
				actionSetup.canTargetRotate = acOverride.canTargetRotate();
			}
		}

		// make the attacker face the defender if they can rotate
		if(actionSetup.canAttackerRotate && character != targetChars[i]) {
			yield return StartCoroutine(rotateToLookAtOpponent(character, targetChars[i].transform.position, false));
		}

		// make the defender face the attacker if they can rotate
		if(actionSetup.canTargetRotate && character != targetChars[i]) {
			yield return StartCoroutine(rotateToLookAtOpponent(targetChars[i], character.transform.position, true));
		}

		/* Post Rotation Override */
		if(acOverride != null)
		{
			yield return StartCoroutine(acOverride.postRotate(i));
		}

		// add the cut scene
		if(addons.cutSceneTiming == TimingOptions.PostActionIn)
		{
			launchCutScene(addons.cutScene, addons.cutSceneRotationFixed);
		}

		// any other effects will play before the attacker's attack animation
		if(addons.otherAddons != null)
		{
			foreach(ActionSingleAddon aOtherEffect in addons.otherAddons)
			{
				playSingleAddon(aOtherEffect.addon, aOtherEffect.delay, new List<GameObject>() {targetChars[i]});
			}
		}

		// Delay before showing the addons
		if(delays.preActionDelay > Util.SUPER_LOW_PRECISION_EPSILON)
		{
			yield return new WaitForSeconds(delays.preActionDelay);
		}

		// Post pre action delay run override again
		if(acOverride != null)
		{
			yield return StartCoroutine(acOverride.postPreActionDelay(i));
		}

		// play the getHit triggers
		battleChar.SetAnimatorActionNum(actionSetup.charSkillNum);
		battleChar.TriggerAnimatorAction();

		// get the char's hit animation going
		foreach(ActionSingleAddon aGetHit in addons.getHitAddons)
		{
			playSingleAddon(aGetHit.addon, aGetHit.delay, new List<GameObject>() {targetChars[i]});
		}


		EffectProcessor processor = null;
		if(processors != null)
		{
			// processors is indexed by target position, so when set it needs one entry per target.
			processor = processors[i];
		}

		// wait for the get hit delay so other actions with addons or getHit delay can be done before the effects set in
		float totalAddonWait = 0.0f;
		for(int j = 0; j < addons.getHitAddons.Length; ++j)
		{
			// The final hit is the last entry in the array, whatever its delay. The wait below
			// uses the longest delay.
			bool lastHit = (j + 1 >= addons.getHitAddons.Length);
			StartCoroutine(handleAddonHitAddons(addons.getHitAddons[j], lastHit,
				targetChars[i], processor));
			if(addons.getHitAddons[j].delay > totalAddonWait)
			{
				totalAddonWait = addons.getHitAddons[j].delay;
			}
		}

		if(totalAddonWait > Util.SUPER_LOW_PRECISION_EPSILON)
		{
			yield return new WaitForSeconds(totalAddonWait);
		}

		if(acOverride != null)
		{
			yield return StartCoroutine(acOverride.onLastGetHit(i));
		}

		// wait for the post hit animation delay
		if(delays.delayAfterGetHit > Util.SUPER_LOW_PRECISION_EPSILON)
		{
			yield return new WaitForSeconds(delays.delayAfterGetHit);
		}

		if(acOverride != null)
		{
			yield return StartCoroutine(acOverride.actionDone(i));
		}

		// return the enemy back to their starting position
		rotateEnemyToOriginalPosition(i);
	}

	private IEnumerator doIndividualProjectileAction()
	{
		// play the intro animation
		if(actionSetup.movementType == IntroType.Walk) {
			yield return StartCoroutine(walk(getActionPosition(targetChars[0])));
		}
		else if(actionSetup.movementType == IntroType.ActionIn) {
			// jump towards the target position
			yield return StartCoroutine(jump(getActionPosition(targetChars[0])));
		}

		/* Pre Rotation Override */
		if(acOverride != null)
		{
			yield return StartCoroutine(acOverride.preRotate(0));
		}

		if(acOverride != null)
		{
			if(actionSetup.canAttackerRotate)
			{
				actionSetup.canAttackerRotate = acOverride.canAttackerRotate();
			}
			if(actionSetup.canTargetRotate)
			{
				actionSetup.canTargetRotate = acOverride.canTargetRotate();
			}
		}

		// rotate to the average of the opponents' position
		Vector3 averageOpponentPosition = Vector3.zero;
		foreach(GameObject target in targetChars) {
			averageOpponentPosition += target.transform.position;
		}
		// There is always at least one target here, because startAction exits earlier on an empty
		// list.
		averageOpponentPosition *= 1f / targetChars.Count;

		// make the attacker face the defender if they can rotate
		if(actionSetup.canAttackerRotate) {
			yield return StartCoroutine(rotateToLookAtOpponent(character, averageOpponentPosition, false));
		}


		for(int i = 0; i < targetChars.Count; ++i)
		{

			// make the defender face the attacker if they can rotate
			if(actionSetup.canTargetRotate && character != targetChars[i]) {
				yield return StartCoroutine(rotateToLookAtOpponent(targetChars[i], character.transform.position, true));
			}

			/* Post Rotation Override */
			if(acOverride != null)
			{
				yield return StartCoroutine(acOverride.postRotate(i));
			}
		}

		// add the cut scene
		if(addons.cutSceneTiming == TimingOptions.PostActionIn)
		{
			launchCutScene(addons.cutScene, addons.cutSceneRotationFixed);
		}

		for(int i = 0; i < targetChars.Count; ++i)
		{
			// any other effects will play before the attacker's attack animation
			if(addons.otherAddons != null)
			{
				foreach(ActionSingleAddon aOtherEffect in addons.otherAddons)
				{
					playSingleAddon(aOtherEffect.addon, aOtherEffect.delay, new List<GameObject>() {targetChars[i]});
				}
			}

			// Delay before showing the addons
			if(delays.preActionDelay > Util.SUPER_LOW_PRECISION_EPSILON)
			{
				yield return new WaitForSeconds(delays.preActionDelay);
			}

			// Post pre action delay run override again
			if(acOverride != null)
			{
				yield return StartCoroutine(acOverride.postPreActionDelay(i));
			}
		}

		// play the getHit triggers
		battleChar.SetAnimatorActionNum(actionSetup.charSkillNum);
		battleChar.TriggerAnimatorAction();
		float totalAddonWait = 0.0f;

		// create a projectile to hit each target.
		for(int i = 0; i < projectileSettings.Length; ++i)
		{
			// create a projectile to hit each target
			StartCoroutine(createProjectile(targetChars[projectileSettings[i].targetIndex], addons.getHitAddons[i], 0.0f, i));

			// play the hit animations
			foreach(ActionSingleAddon aGetHit in addons.getHitAddons)
			{
				playSingleAddon(aGetHit.addon, aGetHit.delay, new List<GameObject>() {targetChars[projectileSettings[i].targetIndex]});
			}

			EffectProcessor processor = null;
			if(processors != null)
			{
				processor = processors[projectileSettings[i].targetIndex];
			}

			bool lastHit = true;
			// A projectile is the final hit for its target only if no later projectile setting
			// aims at the same targetIndex.
			for(int j = i + 1; j < projectileSettings.Length; ++j)
			{
				if(projectileSettings[j].targetIndex == projectileSettings[i].targetIndex)
				{
					lastHit = false;
					break;
				}
			}
			// wait for the get hit delay so other actions with addons or getHit delay can be done before the effects set in
			StartCoroutine(handleAddonHitAddons(addons.getHitAddons[i], lastHit,
				targetChars[projectileSettings[i].targetIndex], processor));

			totalAddonWait = Mathf.Max(totalAddonWait, addons.getHitAddons[i].delay);
		}

		if(totalAddonWait > Util.SUPER_LOW_PRECISION_EPSILON)
		{
			yield return new WaitForSeconds(totalAddonWait);
		}

		for(int i = 0; i < targetChars.Count; ++i)
		{
			// override wait for last hit
			if(acOverride != null)
			{
				yield return StartCoroutine(acOverride.onLastGetHit(i));
			}
		}

		// Pre-prop delay
		if(delays.delayAfterGetHit > Util.SUPER_LOW_PRECISION_EPSILON)
		{
			yield return new WaitForSeconds(delays.delayAfterGetHit);
		}

		for(int i = 0; i < targetChars.Count; ++i)
		{
			// override action done
			if(acOverride != null)
			{
				yield return StartCoroutine(acOverride.actionDone(i));
			}

			// return the enemy back to their starting position
			rotateEnemyToOriginalPosition(i);
		}
	}

	private IEnumerator doIndividualActions()
	{
		if(projectileSettings != null && projectileSettings.Length > 0)
		{
			yield return doIndividualProjectileAction();
		}
		else
		{
			for(int i = 0; i < targetChars.Count; ++i)
			{
				yield return doIndividualAction(i);
			}
		}
	}

	private IEnumerator handleAddonHitAddons(ActionSingleAddon actionSingle, bool finalHit, GameObject targetChar, EffectProcessor processor)
	{
		if(actionSingle.delay > Util.SUPER_LOW_PRECISION_EPSILON)
		{
			yield return new WaitForSeconds(actionSingle.delay);
		}

		ActionStateHandler.ActionEvent(character, targetChar, actionName, ActionStateHandler.ActionEvents.HitEvent);

		if(acOverride != null && acOverride.HasTarget(targetChar) && targetChar.GetComponent<BattleCharacter>() != null
			&& targetChar.GetComponent<BattleCharacter>().isHeroTeam != acOverride.character.GetComponent<BattleCharacter>().isHeroTeam)
		{
			// When the override targets this character and is on the opposing team, the hit counts
			// as final only once the override has completed.
			finalHit = finalHit && acOverride.isOverrideCompleted();
		}

		// The caster's queue runs on every hit against the first target and is never passed as a
		// final hit.
		if(casterProcessor != null && targetChars.Count > 0)
		{
			casterProcessor.processActionQueue(character.GetComponent<BattleCharacter>(), targetChars[0].GetComponent<BattleCharacter>(), false);
		}

		if(processor != null)
		{
			if(acOverride == null || acOverride.allowProcessEffect())
				processor.processActionQueue(character.GetComponent<BattleCharacter>(), targetChar.GetComponent<BattleCharacter>(), finalHit);
		}

		if(acOverride != null)
		{
			acOverride.getHitTriggered();
		}

		BattleChar targetBattleChar = targetChar.GetComponent<BattleChar>();

		DeliverHit(targetBattleChar);
	}

	private void DeliverHit(BattleChar targetBattleChar)
	{
		if(actionSetup.getHitTrigger == getHitTriggerType.getHit)
		{
			targetBattleChar.TriggerAnimatorHit();
		}
		else if(actionSetup.getHitTrigger == getHitTriggerType.getBuff && targetBattleChar.GetInstanceID() != battleChar.GetInstanceID())
		{
			targetBattleChar.TriggerAnimatorBuff();
		}
	}

	private IEnumerator doGroupProjectileAction()
	{
		// play the intro animation
		if(actionSetup.movementType == IntroType.Walk) {
			yield return StartCoroutine(walk(getActionPosition(targetChars[0])));
		}
		else if(actionSetup.movementType == IntroType.ActionIn) {
			// jump towards the target position
			yield return StartCoroutine(jump(getActionPosition(targetChars[0])));
		}

		/* Pre Rotation Override */
		if(acOverride != null)
		{
			yield return StartCoroutine(acOverride.preRotate(0));
		}

		if(acOverride != null)
		{
			if(actionSetup.canAttackerRotate)
			{
				actionSetup.canAttackerRotate = acOverride.canAttackerRotate();
			}
			if(actionSetup.canTargetRotate)
			{
				actionSetup.canTargetRotate = acOverride.canTargetRotate();
			}
		}

		// rotate to the average of the opponents' position
		Vector3 averageOpponentPosition = Vector3.zero;
		foreach(GameObject target in targetChars) {
			averageOpponentPosition += target.transform.position;
		}
		averageOpponentPosition *= 1f / targetChars.Count;

		// make the attacker face the defender if they can rotate
		if(actionSetup.canAttackerRotate) {
			yield return StartCoroutine(rotateToLookAtOpponent(character, averageOpponentPosition, false));
		}

		for(int i = 0; i < targetChars.Count; ++i)
		{

			// make the defender face the attacker if they can rotate
			if(actionSetup.canTargetRotate && character != targetChars[i]) {
				yield return StartCoroutine(rotateToLookAtOpponent(targetChars[i], character.transform.position, true));
			}

			/* Post Rotation Override */
			if(acOverride != null)
			{
				yield return StartCoroutine(acOverride.postRotate(i));
			}
		}

		// add the cut scene
		if(addons.cutSceneTiming == TimingOptions.PostActionIn)
		{
			launchCutScene(addons.cutScene, addons.cutSceneRotationFixed);
		}

		for(int i = 0; i < targetChars.Count; ++i)
		{
			// any other effects will play before the attacker's attack animation
			if(addons.otherAddons != null)
			{
				foreach(ActionSingleAddon aOtherEffect in addons.otherAddons)
				{
					playSingleAddon(aOtherEffect.addon, aOtherEffect.delay, new List<GameObject>() {targetChars[i]});
				}
			}

			// Delay before showing the addons
			if(delays.preActionDelay > Util.SUPER_LOW_PRECISION_EPSILON)
			{
				yield return new WaitForSeconds(delays.preActionDelay);
			}

			// Post pre action delay run override again
			if(acOverride != null)
			{
				yield return StartCoroutine(acOverride.postPreActionDelay(i));
			}
		}

		// play the getHit triggers
		battleChar.SetAnimatorActionNum(actionSetup.charSkillNum);
		battleChar.TriggerAnimatorAction();
		float totalAddonWait = 0.0f;

		for(int i = 0; i < targetChars.Count; ++i)
		{
			// create a projectile to hit each target
			for(int j = 0; j < projectileSettings.Length; ++j)
			{
				// Every target gets one projectile per projectile setting. Each target's
				// projectiles are created just before its hit coroutines, so those coroutines read
				// the delay computed for that target.
				StartCoroutine(createProjectile(targetChars[i], addons.getHitAddons[j], 0.0f, j));
			}

			// play the hit animations
			foreach(ActionSingleAddon aGetHit in addons.getHitAddons)
			{
				playSingleAddon(aGetHit.addon, aGetHit.delay, new List<GameObject>() {targetChars[i]});
			}

			EffectProcessor processor = null;
			if(processors != null)
			{
				processor = processors[i];
			}

			float wait = 0.0f;
			for(int j = 0; j <  addons.getHitAddons.Length; ++j)
			{
				// wait for the get hit delay so other actions with addons or getHit delay can be done before the effects set in
				StartCoroutine(handleAddonHitAddons(addons.getHitAddons[j], (j == addons.getHitAddons.Length - 1),
					targetChars[i], processor));

				wait = Mathf.Max(wait, addons.getHitAddons[j].delay);
			}

			totalAddonWait = Mathf.Max(totalAddonWait, wait);
		}

		// Wait for projectiles to hit
		if(totalAddonWait > Util.SUPER_LOW_PRECISION_EPSILON)
		{
			yield return new WaitForSeconds(totalAddonWait);
		}

		for(int i = 0; i < targetChars.Count; ++i)
		{
			// override wait for last hit
			if(acOverride != null)
			{
				yield return StartCoroutine(acOverride.onLastGetHit(i));
			}
		}
		
		// Pre-prop delay
		if(delays.delayAfterGetHit > Util.SUPER_LOW_PRECISION_EPSILON)
		{
			yield return new WaitForSeconds(delays.delayAfterGetHit);
		}

		for(int i = 0; i < targetChars.Count; ++i)
		{
			// override action done
			if(acOverride != null)
			{
				yield return StartCoroutine(acOverride.actionDone(i));
			}

			// return the enemy back to their starting position
			rotateEnemyToOriginalPosition(i);
		}
	}


	/* This Action Controller does the same thing to all the targets at once */
	private IEnumerator doGroupAction() {
		// play the intro animation
		Vector3 walkToPosition = Vector3.MoveTowards(getAverageActionPosistion(), startingCharPosition, actionSetup.distanceToTarget);

		if(actionSetup.movementType == IntroType.Walk) {
			yield return StartCoroutine(walk(walkToPosition));
		}

		// make all the targets face the attacker
		if(actionSetup.canTargetRotate) {
			foreach(GameObject target in targetChars) {
				// make the defender face the attacker
				if(character != target) {
					yield return StartCoroutine(rotateToLookAtOpponent(target, character.transform.position, false));
				}
			}
		}

		// make the attacker face the targets
		if(actionSetup.canAttackerRotate) {
			yield return StartCoroutine(rotateToLookAtOpponent(character, getAverageActionPosistion(), true));
		}

		// add the cut scene
		if(addons.cutSceneTiming == TimingOptions.PostActionIn)
		{
			launchCutScene(addons.cutScene, addons.cutSceneRotationFixed);
		}

		// Delay before showing the addons
		if(delays.preActionDelay > Util.SUPER_LOW_PRECISION_EPSILON)
		{
			yield return new WaitForSeconds(delays.preActionDelay);
		}

		// play the getHit triggers
		battleChar.SetAnimatorActionNum(actionSetup.charSkillNum);
		battleChar.TriggerAnimatorAction();
		float maxDelay = 0.0f;
		// Holds instance IDs in the order targets were processed, so later repeats can count
		// earlier hits on the same character.
		List<int> hitAlready = new List<int>(targetChars.Count);

		for(int i = 0; i < targetChars.Count; ++i)
		{
			GameObject targetChar = targetChars[i];
			EffectProcessor processor = null;
			if(processors != null)
			{
				processor = processors[i];
			}

			BattleChar targetBattleChar = targetChar.GetComponent<BattleChar>();

			// Get hit addons
			foreach(ActionSingleAddon aGetHit in addons.getHitAddons)
			{
				playSingleAddon(aGetHit.addon, aGetHit.delay, new List<GameObject>() {targetChar});
			}

			// any other effects that are played by this character
			foreach(ActionSingleAddon aOtherEffect in addons.otherAddons)
			{
				playSingleAddon(aOtherEffect.addon, aOtherEffect.delay, new List<GameObject>() {targetChar});
			}


			for(int j = 0; j < addons.getHitAddons.Length; ++j)
			{
				// wait for the get hit delay
				float randDelay = UnityEngine.Random.Range(0f, delays.randomGroupHitDelay);

				// Setup delay for "multirandom" hit anims for aoe skills
				float subsequentSeconds = GSProperties.ByIdAsFloat("multi-random subsequent hit animation delay");
				// Each earlier occurrence of this target in targetChars adds one more step of the
				// configured delay. For example, with a 0.2 s setting, a target listed for the
				// third time gets 0.4 s added, so repeated hits on one target play one after
				// another.
				float subsequentHitDelay = subsequentSeconds * hitAlready.Count(x => x == targetChar.GetInstanceID());

				// add up the get hit anim delay, subsequent hit delay and other delay
				float extraDelay = randDelay + subsequentHitDelay;
				// maxDelay tracks only the random and subsequent part, not the addon's own delay.
				// The closing wait below covers just that part plus delayAfterGetHit.
				if(extraDelay > maxDelay)
				{
					maxDelay = extraDelay;
				}

				float totalDelay = extraDelay + addons.getHitAddons[j].delay;

				int lastIndexOfCharacter = targetChars.LastIndexOf(targetChar);
				// Only the last getHit addon on the last occurrence of this target in the list
				// counts as the final hit. Duplicate entries therefore finalize their effects
				// once.
				bool lastHit = (j == addons.getHitAddons.Length - 1) && lastIndexOfCharacter == i; 
				StartCoroutine(setGetHitTriggerWithDelay(targetBattleChar,
					totalDelay, // get hit addons delay
					targetChar, processor, lastHit)
				);
			}

			// make sure what gets hit first is first in the list
			hitAlready.Add(targetChar.GetInstanceID());
		}

		// if the action has a random delay to play the effects, add that delay here
		if(maxDelay + delays.delayAfterGetHit > Util.SUPER_LOW_PRECISION_EPSILON)
		{
			yield return new WaitForSeconds(maxDelay + delays.delayAfterGetHit);
		}

		// any opponents that are rotated back to their original rotation
		for(int i = 0; i < targetChars.Count; ++i)
		{
			rotateEnemyToOriginalPosition(i);
		}
	}

	/* --------------------------------------------------------------------
	 * Delay Addon playing functions 
	 --------------------------------------------------------------------*/
	/* This function will play the delayed addons, loop through the target characters */
	void playAddons(ActionBasicAddon[] addons, float[] delays, List<GameObject> targets)
	{
		for(int i = 0; i < addons.Length; ++i)
		{
			ActionBasicAddon addon = addons[i];
			float delay = addons[i].startDelay;

			// play each addon
			playSingleAddon(addon, delay, targets);
		}
	}

	/* This function will play a single addon, wait for the delayed time */
	void playSingleAddon(ActionBasicAddon addon, float delay, List<GameObject> targets)
	{
		if(addon == null)
		{
			return;
		}

		// Target addons play once on each listed target. Self addons play once on the attacker.
		if(addon.castOn == ActionBasicAddon.CastOn.Target)
		{
			// play the animation. wait the delay value for each target
			foreach(GameObject target in targets)
			{
				StartCoroutine(addBasicAddon(addon, delay, target.transform));
			}
		}
		else // cast on self
		{
			StartCoroutine(addBasicAddon(addon, delay, character.transform));
		}
	}

	/* Easy to get to functions to play addons */
	IEnumerator addBasicAddon(ActionBasicAddon addon, float getHitDelay, Transform target)
	{
		if(addon == null) {
			yield break;
		}

		Transform attachTo = null;

		if(!addon.attachTo.Equals(string.Empty))
		{
			// Searches all descendants, including the target itself, and uses the first exact name
			// match.
			attachTo = findChildByName(addon.attachTo, target);
		}

		// The caller's delay and the addon's own startDelay add up. For example, 0.3 + 0.2 = 0.5
		// s.
		float delay = getHitDelay + addon.startDelay;
		if(delay > Util.SUPER_LOW_PRECISION_EPSILON) {
			yield return new WaitForSeconds(delay);
		}

		ActionBasicAddon createdAddon = Instantiate(addon, target.position, target.rotation) as ActionBasicAddon;

		if(attachTo != null && createdAddon != null)
		{
			createdAddon.transform.parent = attachTo;
			createdAddon.transform.localPosition = Vector3.zero;
			createdAddon.transform.localEulerAngles = Vector3.zero;
		}

		BattleChar targetBattleChar = target.GetComponent<BattleChar>();

		// A flipped character gets the addon turned 180° about y and mirrored on z. The target
		// must carry a BattleChar.
		if(targetBattleChar.wasCharFlipped() && createdAddon.flipIfCharFlipped)
		{
			createdAddon.transform.localEulerAngles = new Vector3(createdAddon.transform.localEulerAngles.x, createdAddon.transform.localEulerAngles.y + 180, createdAddon.transform.localEulerAngles.z);
			createdAddon.transform.localScale = new Vector3(createdAddon.transform.localScale.x, createdAddon.transform.localScale.y, createdAddon.transform.localScale.z * -1);
		}
	}

	Transform findChildByName(string name, Transform parent)
	{
		Transform[] childs = parent.GetComponentsInChildren<Transform>();

		foreach(Transform child in childs)
		{
			if(child.name.Equals(name))
			{
				return child;
			}
		}

		return null;
	}

	public IEnumerator createProjectile(GameObject target, ActionSingleAddon addon, float additionalDelay = 0.0f, int projectileIndex = 0) {
		if(addon == null)
		{
			yield break;
		}

		if(projectileIndex >= projectileSettings.Length)
		{
			yield break;
		}

		if(projectileSettings[projectileIndex].projectile == null) {
			yield break;
		}

		// these as probably costly. should figure out a better way to do it.
		Vector3 targetPos;

		// The destination bone is looked up with FindChild, while the origin bone is found with
		// Util.FindInTransformChildren.
		if((projectileSettings[projectileIndex].destinationBone != null) && (projectileSettings[projectileIndex].destinationBone != string.Empty)
			&& (target.transform.FindChild(projectileSettings[projectileIndex].destinationBone) != null))
		{
			Transform bone = target.transform.FindChild(projectileSettings[projectileIndex].destinationBone);
			if(bone != null)
			{
				targetPos = bone.position;
			}
			else
			{
				Debug.LogError(string.Format("{0}.ActionController.createProjectile: Could not find a bone named {1}.",
					gameObject.name, projectileSettings[projectileIndex].originBone));
				targetPos = target.transform.position;
			}
		}
		else if(projectileSettings[projectileIndex].targetMidMarker)
		{
			BattleChar targetBattleChar = target.GetComponent<BattleChar>();
			// Aiming at the mid marker needs a BattleChar on the target.
			targetPos = targetBattleChar.midMarker.position;
		}
		else
		{
			targetPos = target.transform.position;
		}

		float distance = Vector3.Distance(character.transform.position, targetPos);
		// projectileSpeed must be above zero. Travel time is the straight-line distance from the
		// attacker's pivot to the target point, not from the origin bone.
		float projTime = distance / projectileSettings[projectileIndex].projectileSpeed;

		// The delay on the shared getHit addon is overwritten here, as the projectile delay plus
		// the travel time. For example, a 0.5 s delay with 6 units at speed 12 gives 0.5 + 0.5 =
		// 1.0 s. StartCoroutine runs this method up to its first yield before returning, so the
		// caller's handleAddonHitAddons, started right after, already reads the new value. If the
		// method exits early above, the configured delay is kept.
		addon.delay = projectileSettings[projectileIndex].projectileDelay + additionalDelay + projTime;
		// the projectile delay time
		if(projectileSettings[projectileIndex].projectileDelay + additionalDelay > Util.SUPER_LOW_PRECISION_EPSILON) {
			yield return new WaitForSeconds(projectileSettings[projectileIndex].projectileDelay + additionalDelay);
		}
		Vector3 startPos;
		if(projectileSettings[projectileIndex].originBone.Equals(string.Empty)) {
			startPos = character.transform.position;
		}
		else {
			Transform bone = Util.FindInTransformChildren(character.transform, projectileSettings[projectileIndex].originBone);
			if(bone != null)
			{
				startPos = bone.position;
			}
			else
			{
				Debug.LogError(string.Format("{0}.ActionController.createProjectile: Could not find a bone named {1}.",
					gameObject.name, projectileSettings[projectileIndex].originBone));
				startPos = character.transform.position;
			}
		}
		ActionProjectile ap = Instantiate(projectileSettings[projectileIndex].projectile) as ActionProjectile;

		ap.setup(startPos, targetPos, projectileSettings[projectileIndex].projectileArc,
			projTime);

		ActionStateHandler.ActionEvent(character, target, actionName, ActionStateHandler.ActionEvents.ProjectileEvent);

		// the projectile travel time
		if(projTime > Util.SUPER_LOW_PRECISION_EPSILON) {
			yield return new WaitForSeconds(projTime);
		}

		if(ap == null)
		{
			Destroy(ap.gameObject);
		}
		else
		{
			ap.impact();
		}
	}

	private IEnumerator setGetHitTriggerWithDelay(BattleChar targetBattleChar, float delay, GameObject targetChar, EffectProcessor processor, bool finalHit)
	{
		// This counts hits that are still waiting. Update reports any that remain when the action
		// ends, because Destroy stops this component's coroutines and those hits never land.
		waitingForHits++;
		if(delay > Util.SUPER_LOW_PRECISION_EPSILON)
		{
			yield return new WaitForSeconds(delay);
		}
		waitingForHits--;

		ActionStateHandler.ActionEvent(character, targetChar, actionName, ActionStateHandler.ActionEvents.HitEvent);

		if(casterProcessor != null && targetChars.Count > 0)
		{
			casterProcessor.processActionQueue(character.GetComponent<BattleCharacter>(), targetChars[0].GetComponent<BattleCharacter>(), false);
		}
		if(processor != null)
		{
			// Only getHit-type actions can mark a final hit. Buff actions always pass false.
			processor.processActionQueue(character.GetComponent<BattleCharacter>(), targetChar.GetComponent<BattleCharacter>(), finalHit && actionSetup.getHitTrigger == getHitTriggerType.getHit);
		}

		DeliverHit(targetBattleChar);
	}

	/* --------------------------------------------------------------------
	 * ActionController movement functions
	 --------------------------------------------------------------------*/
	private IEnumerator startActionOut(Vector3 targetPosition)
	{
		battleChar.SetAnimatorActionNum(0);
		battleChar.SetAnimatorTriggerByName(actionSetup.actionOut.triggerName);

		// Waits startTime, then starts the tween and waits out movementTime plus endTime. The
		// tween itself is never awaited.
		yield return new WaitForSeconds(actionSetup.actionOut.startTime);
		character.transform.DOMove(targetPosition, actionSetup.actionOut.movementTime).SetEase(Ease.Linear);
		yield return new WaitForSeconds(actionSetup.actionOut.movementTime + actionSetup.actionOut.endTime);
	}

	private IEnumerator jump(Vector3 targetPosition)
	{
		battleChar.SetAnimatorTriggerByName(actionSetup.actionIn.triggerName);

		yield return new WaitForSeconds(actionSetup.actionIn.startTime);
		// Same timeline as actionOut: trigger, startTime, a linear move over movementTime, then
		// endTime.
		character.transform.DOMove(targetPosition, actionSetup.actionIn.movementTime).SetEase(Ease.Linear);
		yield return new WaitForSeconds(actionSetup.actionIn.movementTime + actionSetup.actionIn.endTime);
	}
	
	private IEnumerator walk(Vector3 targetPosition) {
		float distance = Vector3.Distance(character.transform.position, targetPosition);
		// Moves of under 0.1 units are skipped. After the wait, the position is set directly so
		// the attacker ends exactly on the target point. walkSpeed must be above zero.
		if(distance > 0.1f)
		{
			float timeWalking = distance / actionSetup.walkSpeed;

			// Turns only around the Y axis so the attacker stays upright.
			character.transform.DOLookAt(targetPosition, 0.25f, AxisConstraint.Y);
			character.transform.DOMove(targetPosition, timeWalking).SetEase(Ease.Linear);

			battleChar.SetAnimatorTriggerByName("startWalk");
			yield return new WaitForSeconds(timeWalking);
			battleChar.SetAnimatorTriggerByName("stopWalk");
			character.transform.position = targetPosition;
		}
	}

	/* Functions used to make character roations */
	private IEnumerator rotateToLookAtOpponent(GameObject c1, Vector3 lookAtPos, bool waitForFinish) {
		// Skips the turn when both points nearly coincide after Vector3To2, since there is no
		// direction to face.
		if(Vector2.Distance(c1.transform.position.Vector3To2(), lookAtPos.Vector3To2()) >= Util.SUPER_LOW_PRECISION_EPSILON) {
			c1.transform.DOLookAt(lookAtPos, 0.2f, AxisConstraint.Y);

			if(waitForFinish) {
				yield return new WaitForSeconds(0.2f);
			}
		}
	}

	/* Reset that character back to it's orignal position */
	private void rotateEnemyToOriginalPosition(int enemyID) {
		// return back to the orignal rotation
		if(enemyID > 0) {
			// Index 0 is not rotated back here. rotateToOriginalPositions turns every target back
			// at the end of startAction.
			targetChars[enemyID].transform.DORotate(startingTargetRotations[enemyID].eulerAngles, 0.25f);
		}
	}

	/* Rotates all the battle characters back to their original position */
	private IEnumerator rotateToOriginalPositions() {
		// convert all the characters back to their starting rotation
		character.transform.DORotate(startingCharRotation.eulerAngles, 0.25f);
		if(targetChars.Count > 0) {
			for(int i = 0; i < targetChars.Count; ++i) {
				targetChars[i].transform.DORotate(startingTargetRotations[i].eulerAngles, 0.25f);
			}
		}

		// Matches the 0.25 s rotation tweens above so the action ends after everyone has turned
		// back.
		yield return new WaitForSeconds(0.25f);
	}

	private Vector3 getActionPosition(GameObject targetChar)
	{
		// Stops distanceToTarget short of the target on the line back to the attacker's starting
		// position.
		return Vector3.MoveTowards(targetChar.transform.position, startingCharPosition, actionSetup.distanceToTarget);
	}

	private Vector3 getAverageActionPosistion() {
		Vector3 result = Vector3.zero;
		foreach(GameObject target in targetChars) {
			result += target.transform.position;
		}
		result /= targetChars.Count;
		return result;
	}
}
