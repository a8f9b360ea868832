/*
 * Spawns a character model for menu display from its class ID. Load3DModel looks up the class,
 * loads its prefab asynchronously and passes it to SetupPrefab. SetupPrefab wraps an instance in a
 * new pivot object, repositions and rescales it by size rating, and points its camera-facing
 * components at the given camera. It then removes gameplay scripts and stray renderers. Every
 * failure reports null through the completion callback, and ClampHeight can later shrink a spawned
 * pivot so its measured height fits a limit.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MenuModelLoader
{
    /// <summary>
    /// Scripts kept by StripGameComponents. The match uses the exact runtime type, so subclasses of
    /// these types are still destroyed. The three camera-facing types must stay so the camera
    /// assigned in SetupCamera keeps working.
    /// </summary>
    public static readonly List<Type> IMPORTANT_COMPONENT_TYPES = new List<Type>
    { typeof(BattleChar),
      typeof(ActionStateHandler),
      typeof(AlwaysFaceCamera),
      typeof(AlwaysMatchCameraRotation),
      typeof(Billboard)
    };

    /// <summary>
    /// Class IDs for which SetupPrefab skips RepositionOverRoot; the scale step still runs for
    /// them.
    /// </summary>
    public static readonly int[] DONT_REPOSITION_CLASSIDS = new int[]
    {
        125, //Cthunk Lord
        157  //Durakk
    };

    /// <summary>
    /// The completion callback receives the pivot built by SetupPrefab, or null. For an unknown
    /// class or a load that fails to start, it is called before this method returns; otherwise it
    /// is called later from the load callbacks.
    /// </summary>
    public static void Load3DModel(int classID, Transform parent, Vector3 localPosition, Quaternion localRotation, float baseScale, Camera characterCamera, GameObject callingGameObject, 
                                   Action<GameObject> completeCallback = null, bool stripGameScripts = true)
    {
        GSCharacter character = GSCharacter.ByClassID(classID);

        if (character == null)
        {
            Debug.LogError("MenuModelLoader.Load3DModel() Can't find unit class " + classID);

            if (completeCallback != null)
            {
                completeCallback(null);
            }

            return;
        }

        AssetBundles.AssetBundleLoadAssetOperation op = Singleton<ABM>.Instance.GetPrefabAsync(character.resourceName, (GameObject prefab) =>
        {
            if (prefab == null)
            {
                Debug.LogError("MenuModelLoader.Load3DModel() Can't load prefab " + character.resourceName);
                if (completeCallback != null) { completeCallback(null); } return;
            }

            // set up the model object
            Debug.LogWarning("spawning on target: " + parent.name);
            // The load completes asynchronously, so the requesting object may have been destroyed
            // or deactivated by now; in that case no model is spawned and null is reported.
            if (callingGameObject == null || !callingGameObject.activeInHierarchy)
            {
                Debug.LogWarning("parent is not active, ignoring 3d model loading");
                if (completeCallback != null) { completeCallback(null); } return;
            }
            GameObject modelObj = SetupPrefab(prefab, classID, parent, localPosition, localRotation, baseScale, characterCamera, callingGameObject, stripGameScripts);

            if (completeCallback != null)
            {
                completeCallback(modelObj);
            }
            return;

        }, null, (string error) =>
        {
            Debug.LogError("MenuModelLoader.Load3DModel() Error while loading " + character.resourceName + ": " + error);
            if (completeCallback != null) { completeCallback(null); } return;
        });

        // A null operation is treated as a load that never started, and null is reported here.
        if (op == null)
        {
            Debug.LogError("MenuModelLoader.Load3DModel() Can't start the download of " + character.resourceName);
            if (completeCallback != null) { completeCallback(null); } return;
        }
    }

    /// <summary>
    /// Returns the pivot object, not the prefab instance, so callers position, scale or destroy the
    /// pivot. A null prefab yields null and creates nothing.
    /// </summary>
    public static GameObject SetupPrefab(GameObject prefab, int classID, Transform parent, Vector3 localPosition, Quaternion localRotation, float baseScale, Camera characterCamera, GameObject callingGameObject, bool stripGameScripts = true)
    {
        if (prefab == null)
        {
            return null;
        }

		// The pivot carries the requested local position and rotation. This lets the instance sit
		// at the pivot's origin, and scaling is applied to the pivot instead of the model's own
		// transform.
		GameObject tempPivot = new GameObject ();
		tempPivot.transform.SetParent (parent);
		tempPivot.transform.localPosition = localPosition;
		tempPivot.transform.localRotation = localRotation;

        // instantiate
        GameObject modelObj = (GameObject)GameObject.Instantiate(prefab);
		modelObj.transform.SetParent(tempPivot.transform);
		modelObj.transform.localPosition = Vector3.zero;
		modelObj.transform.localRotation = Quaternion.identity;

        // set scale
        BattleChar battleChar = modelObj.GetComponent<BattleChar>();
        //Spirit Leader and Durak work a little differently and dont need to be repositioned.
        if (battleChar != null && !Array.Exists(DONT_REPOSITION_CLASSIDS, x => x == classID))
        {
            battleChar.RepositionOverRoot();
        }
        if (battleChar != null)
        {
            battleChar.characterCamera = characterCamera;
        }

        if (battleChar != null)
        {
            // setup scale
            float sizeRating = battleChar.GetSizeRating();
            // The size rating is remapped around SIZE_RATING_PIVOT by SIZE_RATING_SCALER, and the
            // pivot is scaled by the ratio. For example, with a pivot of 1 and a scaler of 0.5, a
            // rating of 3 gives scaleTo = 1 + 2 * 0.5 = 2 and scaleFactor = 2 / 3.
            float scaleTo = BattleChar.SIZE_RATING_PIVOT + (sizeRating - BattleChar.SIZE_RATING_PIVOT) * BattleChar.SIZE_RATING_SCALER;
            float scaleFactor = scaleTo / sizeRating;

			tempPivot.transform.localScale = Vector3.one;

			Core.FXUtil.Scale (tempPivot, scaleFactor * baseScale);
        }

		tempPivot.name = "MenuModel_" + prefab.name + "_" + classID;
		
		// Cameras are assigned before stripping; the components that use them are in
		// IMPORTANT_COMPONENT_TYPES and survive it.
		SetupCamera(tempPivot, characterCamera);
		
		if (stripGameScripts)
		{
			StripGameComponents(tempPivot);
		}
		else
		{
			// When game scripts are kept, the child named ShadowSnap is still removed from the
			// menu model.
			Transform shadowSnapTransf = Core.Util.FindInTransformChildren(tempPivot.transform, "ShadowSnap");
			if (shadowSnapTransf != null)
			{
				UnityEngine.Object.Destroy(shadowSnapTransf.gameObject);
			}
		}

        // The parent is activated so the model shows even if its container was inactive.
        if (parent != null)
        {
            parent.gameObject.SetActive(true);
        }

		return tempPivot;
    }

    public static void SetupCamera(GameObject modelObj, Camera camera)
    {
        AlwaysFaceCamera[] alwaysFaceCameras = modelObj.GetComponentsInChildren<AlwaysFaceCamera>();
        foreach (AlwaysFaceCamera cameraFacer in alwaysFaceCameras)
        {
            cameraFacer.m_Camera = camera;
        }

        AlwaysMatchCameraRotation[] matchCameras = modelObj.GetComponentsInChildren<AlwaysMatchCameraRotation>();
        foreach (AlwaysMatchCameraRotation matchCamera in matchCameras)
        {
            matchCamera.m_Camera = camera;
        }

        Billboard[] billboards = modelObj.GetComponentsInChildren<Billboard>();
        foreach (Billboard billboard in billboards)
        {
            billboard.m_Camera = camera;
        }
    }

    /// <summary>
    /// Object.Destroy is deferred to the end of the frame, so removed components still exist for
    /// the rest of this frame. Plain MeshRenderers are removed unless their object also has a
    /// ParticleSystem; skinned meshes and particle renderers remain.
    /// </summary>
    public static void StripGameComponents(GameObject modelObj)
    {
        //remove all but important scripts
        MonoBehaviour[] scripts = modelObj.GetComponentsInChildren<MonoBehaviour>();
        foreach (MonoBehaviour behaviour in scripts)
        {
            if (behaviour != null && !IMPORTANT_COMPONENT_TYPES.Contains(behaviour.GetType()))
            {
                MonoBehaviour.Destroy(behaviour);
            }
        }


        //remove any renderers that aren't SkinnedMeshRenderers and don't have a particle system
        Renderer[] renderers = modelObj.GetComponentsInChildren<Renderer>();
        foreach (Renderer render in renderers)
        {
            if (render.GetType() != typeof(SkinnedMeshRenderer) && render.GetComponent<ParticleSystem>() == null)
            {
                Renderer.Destroy(render);
            }
        }
    }

    /// <summary>
    /// Height is the highest top of any skinned or plain mesh renderer's bounds above the object's
    /// world position, divided by its current Y scale; other renderer types are ignored. The result
    /// sets a uniform scale of scale times a shrink factor. For example, a height of 4 with
    /// maxHeight 2 gives factor 0.5, so scale 1.2 becomes 0.6. With no such renderers the height
    /// stays 0 and the factor stays 1.
    /// </summary>
    public static void ClampHeight(GameObject modelObj, float scale, float maxHeight)
    {
        // calculate the height
        float modelHeight = 0;
        Renderer[] renderers = modelObj.GetComponentsInChildren<Renderer>();
        foreach (Renderer render in renderers)
        {
            if (render.GetType() != typeof(SkinnedMeshRenderer) && render.GetType() != typeof(MeshRenderer))
            {
                continue;
            }

            float height = (render.bounds.max.y - modelObj.transform.position.y);
            height /= modelObj.transform.localScale.y;

            if (height > modelHeight)
            {
                modelHeight = height;
            }
        }

        // get the scale to fit the height, if we exceed it
        float heightScale = 1;
        if (modelHeight > maxHeight)
        {
            heightScale = Mathf.Clamp(maxHeight / modelHeight, 0f, 1f);
        }
        Debug.LogWarning(">>> test renderer height: " + modelObj.name + " h: " + modelHeight + "  clampScale : " + heightScale + " maxh : " + maxHeight);
        modelObj.transform.localScale = heightScale * scale * Vector3.one;
    }
}
