/*
 * Sets an Image's sprite by name from asset bundles through ABM.Instance, either on demand or
 * automatically from loadOnStart. Start and Update keep trying the automatic load until any string
 * SetSprite call has run, while the static s_DelaySwap holds it back for every instance. The last
 * successfully loaded path is kept so OnEnable can put it back if the Image has lost its sprite.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SpriteSwapper : MonoBehaviour 
{
	private const string LogTag = "[SpriteSwapper.cs] ";

	public string loadOnStart = string.Empty;
	public Image myImg;
	
	public static bool s_DelaySwap = false;

	/// <summary>
	/// Set by every string SetSprite call, including failing ones, so a failed loadOnStart is not
	/// retried.
	/// </summary>
	bool spriteSwapped;
    string currentSprite;

    void OnEnable()
    {
        if(myImg == null)
        {
            myImg = GetComponent<Image>();
        }
        if (!Core.Str.IsEmpty(currentSprite) && myImg.sprite == null)
        {
            SetSprite(currentSprite);
        }

    }

	// Use this for initialization
	void Start () 
    {
		if( myImg == null ) 
        {
			myImg = GetComponent<Image>();
		}

		if( (!s_DelaySwap) && (false == spriteSwapped) && (!string.IsNullOrEmpty( loadOnStart )) ) 
        {
			SetSprite( loadOnStart );
		}
	}


    void Update()
    {
        if((!s_DelaySwap) && (false == spriteSwapped) && (!string.IsNullOrEmpty(loadOnStart) ) )
        {
            SetSprite(loadOnStart);
        }
    }

    public void SetSprite( string s, bool setNativeSize = false )
    {
		spriteSwapped = true;
		
		if( myImg == null ) 
		{
			myImg = GetComponent<Image>();
		}	
		if( null == myImg )
		{
			Debug.LogError( LogTag + "no Image component found " , this );
			return;
		}
		
		if( string.IsNullOrEmpty( s ) ) 
		{
			UnloadSprite();
			return;			
		}
		
		// Backslashes become slashes so the path is cut after the last separator of either kind;
		// "UI/Icons/coin" loads "coin", and a name with no slash is used whole.
		s = s.Replace( '\\', '/' );	
		
		// Remove first part of the path ( its "Path/To/Images/" so it will be only sprite.name )
        string finalName = s.Remove(0, s.LastIndexOf('/') + 1);
		
		Sprite toSet = null;
		toSet = ABM.Instance.loadAsset<Sprite>(finalName );
	
		if( toSet != null ) 
		{
			myImg.sprite = toSet;
            currentSprite = s;
		}
		else 
		{
			// On a miss the image keeps its previous sprite, and the log lists every loaded bundle
			// across all AssetBundleManager instances.
			string loadedBundles = "\n";
            foreach(AssetBundles.AssetBundleManager bundlemanager in AssetBundles.AssetBundleManager.instances.Values ) {
                foreach (string loadedBundle in bundlemanager.m_LoadedAssetBundles.Keys) {
                    loadedBundles += loadedBundle + "\n";
                }
            }
            Debug.LogError( LogTag + "Sprite resource not found: " + s + "... finalname: " + finalName + "\n" + "Loaded Bundles: " + loadedBundles, this );
		}

        if (setNativeSize) {
            myImg.SetNativeSize();
        }
	}
	
	/// <summary>
	/// Clearing currentSprite stops OnEnable from reloading; the sprite's texture is passed to
	/// Resources.UnloadAsset before the Image lets go of it.
	/// </summary>
	public void UnloadSprite() 
	{
        currentSprite = null;

        if ( null == myImg )
		{
			myImg = GetComponent<Image>();
		}
		
		if ( myImg == null  )
		{
			Debug.LogError( LogTag + "no Image component found " , this );
			return;
		}

		if ( myImg.sprite == null )
            return;


		Resources.UnloadAsset( myImg.sprite.texture );
		myImg.sprite = null;
	}

    /// <summary>
    /// Clearing the remembered path stops OnEnable from swapping in an older sprite; spriteSwapped
    /// is left as is, so a pending loadOnStart can still replace this sprite.
    /// </summary>
    public void SetSprite(Sprite aSprite, bool setNativeSize = false)
    {
        currentSprite = null;

        if (null == myImg)
        {
            myImg = GetComponent<Image>();
        }

        if (myImg == null)
        {
            Debug.LogError(LogTag + "no Image component found ", this);
            return;
        }

        myImg.sprite = aSprite;
        
        if( setNativeSize )
        {
            myImg.SetNativeSize();
        }
    }

    void OnDestroy()
    {
        if (myImg != null)
        {
            myImg.sprite = null;
            myImg = null;
        }
    }
}
