/*
 * Sets up and drives the rails of a battle map. Awake builds one generated opponent rail at the
 * player rail's start and one at each player segment's end, plus a CharacterMovementController per
 * rail; controller index 0 is the player and index i drives opponent rail i-1. StartMovement
 * advances m_CurrentWaveIndex when the player moves and sends the camera along, while Update
 * starts the waiting opponent group early enough to arrive with the player and, on the boss wave,
 * readies and starts the boss intro. AddBoss turns one wave into the boss wave by switching the
 * player rail onto its boss segment and rebuilding that opponent rail. Settings assets load lazily
 * from Resources.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Core;

public class RailManager : MonoBehaviour
{
	public Rail m_PlayerRail;

	public int m_MapID = -1;
	public float m_EnemyRailLength = 10f;

	[System.NonSerialized]
	public FormationSettings m_FormationSettings;

	[System.NonSerialized]
	public CameraOrientationSettings m_CameraOrientationSettings;

	/// <summary>
	/// Thresholds in seconds on the player's remaining movement time: the intro is readied below
	/// 3.5 and started below 0.25.
	/// </summary>
	public static readonly float BOSSINTRO_READY_TIME = 3.5f;
	public static readonly float BOSSINTRO_START_TIME = 0.25f;

	private static readonly int PLAYER_MOVEMENT_DELAY = 0;
	private static readonly int ENEMEY_MOVEMENT_DELAY = 0;

	/// <summary>
	/// Opponent rail 0 waits at the player rail's start and rail i at the end of player segment
	/// i-1, so the count is the segment count plus one.
	/// </summary>
	private List<Rail> m_OpponentRails = new List<Rail>();
	private CharacterMovementController m_PlayerController;
	private CharacterMovementController[] m_OpponentControllers = new CharacterMovementController[0];
	private CameraMovementController m_CameraController;
	/// <summary>
	/// Counts player transitions; the opponents of wave i are m_OpponentControllers[i], driven by
	/// controller index i+1.
	/// </summary>
	private int m_CurrentWaveIndex = 0;
	/// <summary>
	/// -1 means no boss wave; otherwise the index of the opponent rail holding the boss.
	/// </summary>
	private int m_BossWaveIndex = -1;

	private bool m_BossIntroReady = false;
	private bool m_BossIntroStarted = false;

	private static readonly string FORMATION_SETTINGS_PATH
	    = "ResourcesBlitz/FormationSettings";
	private static readonly string CAMERA_ORIENTATION_SETTINGS_PATH
	    = "ResourcesBlitz/CameraOrientationSettings";

	/// <summary>
	/// Floor on the durations StartMovement returns, and the delay after a StartMovement before
	/// Update checks the boss intro thresholds.
	/// </summary>
	private static readonly float MIN_TRANSITION_DURATION = 2f;
	private float m_MinTransitionTimer = 0f;

	public static FormationSettings LoadFormationSettings()
	{
		FormationSettings fSettings
		    = Resources.Load<FormationSettings>(FORMATION_SETTINGS_PATH);
		if (fSettings == null) {
			Debug.LogError(string.Format("RailManager.LoadFormationSettings: Failed to load settings file at resources path {0}.", FORMATION_SETTINGS_PATH));
		}
		return fSettings;
	}

	public static CameraOrientationSettings LoadCameraOrientationSettings()
	{
		CameraOrientationSettings settings
		    = Resources.Load<CameraOrientationSettings>(CAMERA_ORIENTATION_SETTINGS_PATH);
		if (settings == null) {
			Debug.LogError(string.Format("RailManager.LoadCameraOrientationSettings: Failed to load settings file at resources path {0}.", CAMERA_ORIENTATION_SETTINGS_PATH));
		}
		return settings;
	}

	public bool IsBossWave(int waveIndex)
	{
		return m_BossWaveIndex == waveIndex;
	}

	public void LoadSettings()
	{
		// The settings fields are NonSerialized, so they start null; only the missing ones are
		// fetched.
		if (m_FormationSettings == null) {
			m_FormationSettings = LoadFormationSettings();
		}
		if (m_CameraOrientationSettings == null) {
			m_CameraOrientationSettings = LoadCameraOrientationSettings();
		}
	}

	public void AddMember(int controllerIndex, Transform member, int positionIndex)
	{
		// Each new member triggers a formation reselect for the new count, then a snap into place.
		// The player uses boss formations when the current wave is the boss wave, an opponent when
		// its rail is the boss rail; other indices are ignored.
		if (controllerIndex == 0) {
			m_PlayerController.AddMember (member, positionIndex);
			SetControllerFormation (controllerIndex, (m_BossWaveIndex == m_CurrentWaveIndex));
			m_PlayerController.SnapMembersToPositions ();
		} else if (controllerIndex > 0 && controllerIndex <= m_OpponentRails.Count) {
			m_OpponentControllers[controllerIndex - 1].AddMember (member, positionIndex);
			SetControllerFormation (controllerIndex, (m_BossWaveIndex == (controllerIndex - 1)));
			m_OpponentControllers[controllerIndex - 1].SnapMembersToPositions ();
		}
	}

	public void AddBoss(int controllerIndex, Transform member, int positionIndex)
	{
		// Refuses the player side and a boss already recorded above wave 0, adding the member as a
		// normal one instead.
		if (controllerIndex == 0) {
			Debug.LogError(this.gameObject.name + "." + this.GetType().Name + ".AddBoss: Cannot add " + member.gameObject.name + " as a boss on the players team.");
			AddMember(controllerIndex, member, positionIndex);
			return;
		}
		if (m_BossWaveIndex > 0) {
			Debug.LogError(this.gameObject.name + "." + this.GetType().Name + ".AddBoss: Cannot add " + member.gameObject.name + " as a second boss.");
			AddMember(controllerIndex, member, positionIndex);
			return;
		}
		m_BossWaveIndex = controllerIndex - 1;
		// mBossRail must be set before the opponent rail is regenerated, because
		// ReGenerateOpponentBossRail reads the player's last active segment, which is the boss
		// segment only with this flag on.
		m_PlayerRail.mBossRail = true;
		m_PlayerRail.BuildBossSegment();
		ReGenerateOpponentBossRail(m_BossWaveIndex);
		m_OpponentControllers [controllerIndex - 1].AddMember (member, positionIndex);
		SetControllerFormation (controllerIndex, true);
		m_OpponentControllers [controllerIndex - 1].IncrementSegmentIndex ();
		m_OpponentControllers [controllerIndex - 1].SnapMembersToPositions ();
	}

	public SimpleTransform GetCurrentEnemyControllerOrientation()
	{
		// Uses the wave index directly as the opponent array index, the group of the current wave.
		return new SimpleTransform (m_OpponentControllers[m_CurrentWaveIndex].transform);
	}

	public Vector3 GetFormationPosition(int controllerIndex, int placementIndex)
	{
		if (controllerIndex == 0) {
			return m_PlayerController.GetFormation ().GetPlacement (placementIndex).mPosition;
		} else {
			return m_OpponentControllers[controllerIndex - 1].GetFormation ().GetPlacement (placementIndex).mPosition;
		}
	}

	public SimpleTransform GetCurrentPlayerControllerOrientation()
	{
		return new SimpleTransform (m_PlayerController.transform);
	}

	public float StartMovement(int controllerIndex)
	{
		// The timer is reset even for an index that returns 0. For the player, the camera target
		// comes from the player controller's segment end orientation taken before the wave
		// advances; the camera then travels and tracks the player over the player's movement time.
		m_MinTransitionTimer = MIN_TRANSITION_DURATION;
		if (controllerIndex == 0) {
			SimpleTransform endOfSegmentOrientation = m_PlayerController.CalculateSegmentEndOrientation ();
			Vector3 cameraLookPointOffset;
			Vector3 cameraPositionOffset;
			m_CameraOrientationSettings.GetCameraOrientation(
			    m_MapID, false,
			    out cameraPositionOffset, out cameraLookPointOffset);
			SimpleTransform cameraOrientation =
			    CalculateCameraOrientation (endOfSegmentOrientation,
			                                cameraPositionOffset,
			                                cameraLookPointOffset);
			m_CurrentWaveIndex++;
			m_PlayerController.StartMovement (PLAYER_MOVEMENT_DELAY);
			m_CameraController.StartTransition (cameraOrientation,
			                                    m_PlayerController.GetMovementDuration (),
			                                    m_CameraOrientationSettings.m_CameraMotionCurve);
			m_CameraController.StartLookAt (m_PlayerController.transform, cameraLookPointOffset,
			                                m_PlayerController.GetMovementDuration (), 0.25f);
			// Larger of the player's and the new wave's opponent durations plus one second, at
			// least 2: player 4 s and opponents 3 s give 5 s.
			float waveDuration = Mathf.Max (m_PlayerController.GetMovementDuration (),
			                                m_OpponentControllers [m_CurrentWaveIndex].GetMovementDuration ()) + 1;
			if(DialogueManager.Get() != null) {
				// Dialogue is told how much longer the player moves than the waiting opponents.
				DialogueManager.Get().TransitionStarting(m_PlayerController.GetMovementDuration() - m_OpponentControllers [m_CurrentWaveIndex].GetMovementDuration());
			}
			return Mathf.Max(waveDuration, MIN_TRANSITION_DURATION);
		} else if (controllerIndex > 0 && controllerIndex <= m_OpponentRails.Count) {
			m_OpponentControllers [controllerIndex - 1].StartMovement (ENEMEY_MOVEMENT_DELAY);
			if(DialogueManager.Get() != null) {
				DialogueManager.Get().BattleStarting();
			}
			// Opponent calls return their own duration, at least 2 seconds.
			return Mathf.Max(m_OpponentControllers [controllerIndex - 1].GetMovementDuration(), MIN_TRANSITION_DURATION);
		} else {
			return 0f;
		}
	}

	public void SetupBossIntro()
	{
		if (IntroManager.Get () != null) {
			IntroManager.Get().SetupIntro();
		}
	}

	public void ReadyBossIntro()
	{
		// Switches the player to a boss formation before measuring the segment end orientation.
		SetControllerFormation(0, true);
		SimpleTransform prepTransform =
		    m_PlayerController.CalculateSegmentEndOrientation();
		Vector3 cameraLookPointOffset;
		Vector3 cameraPositionOffset;
		m_CameraOrientationSettings.GetCameraOrientation
				(m_MapID, true,
				 out cameraPositionOffset, out cameraLookPointOffset);

		SimpleTransform prepCameraTransform =
		    CalculateCameraOrientation(prepTransform, cameraPositionOffset,
		                               cameraLookPointOffset);
		// If the intro is already running only its final camera pose changes; otherwise the camera
		// cuts there with zero duration.
		if (m_BossIntroStarted) {
			m_CameraController.SetAnimationEndOrientation(prepCameraTransform);
		} else {
			m_CameraController.StartTransition(prepCameraTransform, 0f, null);
			Vector3 cameraLookPoint = prepTransform.GetPosition()
			    + prepTransform.GetRotation() * cameraLookPointOffset;
			m_CameraController.StartLookAt(cameraLookPoint, 0f, 0f);
		}
		BattleTextManager.ClearAllText();
	}

	public void StartBossIntro()
	{
		if (IntroManager.Get () != null) {
			IntroManager.Get().StartIntro();
		}
	}

	private void SetControllerFormation(int controllerIndex, bool boss)
	{
		// GetFormation returns null for an empty side, so a controller with no members gets a null
		// formation.
		if (controllerIndex == 0) {
			Formation playerFormation
			    = m_FormationSettings.GetFormation (
			        true, boss, m_PlayerController.GetMemberCount(), m_MapID);
			m_PlayerController.SetFormation(playerFormation);
		} else {
			Formation opponentFormation
			    = m_FormationSettings.GetFormation(false, boss,
			                                       m_OpponentControllers[controllerIndex-1].GetMemberCount (),
			                                       m_MapID);
			m_OpponentControllers[controllerIndex - 1].SetFormation(opponentFormation);
		}
	}

	private void Update()
	{
		// On the boss wave the checks wait until 2 s after the last StartMovement, and each step
		// runs once, guarded by its flag. The start check sits before the ready check, so if both
		// thresholds are crossed in the same frame the intro starts before it is readied.
		if (m_CurrentWaveIndex == m_BossWaveIndex) {
			m_MinTransitionTimer -= Time.deltaTime;
			if(m_MinTransitionTimer <= 0f) {
				if (!m_BossIntroStarted
				    && m_PlayerController.GetMovementDurationRemaining()
				    < BOSSINTRO_START_TIME) {
					AudioManager.Instance.SetGameState(AudioManager.GameState.BATTLE, "bossfight", false);
					m_BossIntroStarted = true;
					StartBossIntro();
				}
				if (!m_BossIntroReady
				    && m_PlayerController.GetMovementDurationRemaining()
				    < BOSSINTRO_READY_TIME) {
					AudioManager.Instance.SetGameState(AudioManager.GameState.BATTLE, "bossintro", false);
					m_BossIntroReady = true;
					ReadyBossIntro();
				}
			}
		} else if (m_CurrentWaveIndex < m_OpponentRails.Count
		           && m_CurrentWaveIndex > 0
		           && !m_OpponentControllers[m_CurrentWaveIndex].IsMoving() && !m_OpponentControllers[m_CurrentWaveIndex].IsFinishedRail()
		           && m_PlayerController.GetMovementDurationRemaining()
		           < m_OpponentControllers[m_CurrentWaveIndex].GetMovementDuration()) {
			// The waiting opponents start once the player's remaining time drops below their full
			// movement time, so both arrive together: opponents needing 3 s start when the player
			// has under 3 s left. Wave 0 is excluded, and controller index wave+1 is opponent
			// array index wave.
			StartMovement(m_CurrentWaveIndex+1);
		}
	}

	private void GenerateOpponentRail(Waypoint playerBattleWaypoint)
	{
		// Builds a two-waypoint rail facing against the given player waypoint. With
		// oppositeForward = -Z, a player waypoint at the origin and m_EnemyRailLength 10, the end
		// waypoint lands at z=10 and the entry at z=20, so opponents walk toward the player and
		// stop 10 units from it.
		Rail rail = new GameObject("OpponentRail" + m_OpponentRails.Count).AddComponent<Rail>();
		Segment segment = (new GameObject()).AddComponent<Segment>();
		Waypoint nextWaypoint = (new GameObject()).AddComponent<Waypoint>();
		Waypoint entryWaypoint = (new GameObject()).AddComponent<Waypoint>();
		Vector3 oppositeForward = Util.Vector2To3(-playerBattleWaypoint.forward2D, 0f).normalized;
		nextWaypoint.transform.forward = oppositeForward;
		nextWaypoint.transform.position = playerBattleWaypoint.transform.position + oppositeForward * (- 10f);
		nextWaypoint.mForwardInfluence = 0f;
		nextWaypoint.mBackwardInfluence = 0f;
		entryWaypoint.transform.forward = oppositeForward;
		entryWaypoint.transform.position = nextWaypoint.transform.position + oppositeForward * (-m_EnemyRailLength);
		entryWaypoint.mForwardInfluence = 0f;
		entryWaypoint.mBackwardInfluence = 0f;
		segment.mWaypoints = new Waypoint[]{entryWaypoint, nextWaypoint};
		rail.SetSegments(new Segment[]{segment});
		rail.Organize();
		// worldPositionStays true keeps the waypoints where they were placed while the rail joins
		// the player rail's parent.
		rail.transform.SetParent(m_PlayerRail.transform.parent, true);
		m_OpponentRails.Add(rail);
	}

	private void ReGenerateOpponentBossRail(int waveIndex)
	{
		// The last active segment is the boss segment here because AddBoss sets mBossRail first.
		Segment playerBossSegment = m_PlayerRail.GetActiveSegment(m_PlayerRail.GetSegmentCount()-1);
		Waypoint playerBossWaypoint = playerBossSegment.mWaypoints[playerBossSegment.mWaypoints.Length - 1];
		Rail opponentBossRail = m_OpponentRails[waveIndex];
		Segment opponentBossSegment = opponentBossRail.GetActiveSegment(0);
		for (int wpIndex = 0; wpIndex < opponentBossSegment.mWaypoints.Length; ++wpIndex) {
			// Object.Destroy takes effect at the end of the frame; the array is replaced below so
			// the segment stops referring to the old waypoints.
			Object.Destroy(opponentBossSegment.mWaypoints[wpIndex].gameObject);
		}
		Waypoint nextWaypoint = (new GameObject()).AddComponent<Waypoint>();
		Waypoint entryWaypoint = (new GameObject()).AddComponent<Waypoint>();
		Vector3 oppositeForward = Util.Vector2To3(-playerBossWaypoint.forward2D, 0f).normalized;
		nextWaypoint.transform.forward = oppositeForward;
		nextWaypoint.transform.position = playerBossWaypoint.transform.position + oppositeForward * (- 10f);
		nextWaypoint.mForwardInfluence = 0f;
		nextWaypoint.mBackwardInfluence = 0f;
		entryWaypoint.transform.forward = oppositeForward;
		entryWaypoint.transform.position = nextWaypoint.transform.position + oppositeForward * (-m_EnemyRailLength);
		entryWaypoint.mForwardInfluence = 0f;
		entryWaypoint.mBackwardInfluence = 0f;
		// Same layout as GenerateOpponentRail, anchored on the last waypoint of the player's boss
		// segment; the rail is then rebuilt so its points follow the new waypoints.
		opponentBossSegment.mWaypoints = new Waypoint[]{entryWaypoint, nextWaypoint};
		opponentBossRail.Organize();
		opponentBossRail.BuildRail();
	}

	private void Awake()
	{
		if (m_PlayerRail == null) {
			// Without a player rail, setup stops after showing a popup that restarts the game.
			PopupManager.Instance ().NewOkayPopup ("Fatal Error", string.Format ("Map {0} does not have a player rail.", this.gameObject.name), () => StartSceneManager.RestartGame ());
			return;
		}
		LoadSettings();
		// Cleared so GetActiveSegment returns regular segments while the opponent rails are
		// generated.
		m_PlayerRail.mBossRail = false;
		Segment[] playerSegments = m_PlayerRail.GetSegments ();
		GenerateOpponentRail(m_PlayerRail.GetActiveSegment(0).mWaypoints[0]);
		for (int segmentIndex = 0; segmentIndex < playerSegments.Length; ++segmentIndex) {
			GenerateOpponentRail(m_PlayerRail.GetActiveSegment(segmentIndex).mWaypoints[m_PlayerRail.GetActiveSegment(segmentIndex).mWaypoints.Length-1]);
		}
		m_OpponentControllers = new CharacterMovementController[m_OpponentRails.Count];
		for (int controllerIndex = 0; controllerIndex < m_OpponentControllers.Length; ++controllerIndex) {
			// Every controller starts on a main preset formation; AddMember and AddBoss replace it
			// as members arrive.
			m_OpponentControllers[controllerIndex] =
			    CharacterMovementController.SetupController(
			        m_OpponentRails[controllerIndex],
			        m_FormationSettings.m_Formations[(int)FormationSettings.PresetFormations.Opponent_Main],
			        m_FormationSettings.m_CharacterMotionCurve);
		}
		m_PlayerController = CharacterMovementController.SetupController(m_PlayerRail,
		                                                                 m_FormationSettings.m_Formations[(int)FormationSettings.PresetFormations.Player_Main],
		                                                                 m_FormationSettings.m_CharacterMotionCurve);
	}

	private SimpleTransform CalculateCameraOrientation(SimpleTransform waypointOrientation,
	                                                   Vector3 cameraPositionOffset,
	                                                   Vector3 cameraLookPointOffset)
	{
		// Both offsets are rotated into the waypoint's frame. Example: waypoint at the origin with
		// identity rotation, position offset (0,5,-10) and look offset zero put the camera at
		// (0,5,-10) facing the origin.
		Vector3 lookPoint = waypointOrientation.GetPosition() + waypointOrientation.GetRotation() * cameraLookPointOffset;
		Vector3 cameraPosition = waypointOrientation.GetPosition() + waypointOrientation.GetRotation() * cameraPositionOffset;
		Vector3 forward = (lookPoint - cameraPosition).normalized;
		SimpleTransform cameraOrientation = new SimpleTransform(cameraPosition, Quaternion.LookRotation(forward));
		return cameraOrientation;
	}

	private IEnumerator Start()
	{
		 // Try to frame the camera before the level appears
		 SimpleTransform firstWaypointOrientation
		     = m_PlayerController.CalculateSegmentStartOrientation();
		 Vector3 cameraPositionOffset;
		 Vector3 cameraLookPointOffset;
		 m_CameraOrientationSettings.GetCameraOrientation
				(m_MapID, false,
				 out cameraPositionOffset, out cameraLookPointOffset);
		 SimpleTransform startOrientation =
		     CalculateCameraOrientation(firstWaypointOrientation,
		                                cameraPositionOffset,
		                                cameraLookPointOffset);
		 while (Camera.main == null) {
			yield return null;
		 }
		 Camera.main.transform.position = startOrientation.GetPosition();
		 Camera.main.transform.rotation = startOrientation.GetRotation();
		 m_CameraController = CameraMovementController.Instance();
	}
}
