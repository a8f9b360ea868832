using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;

/* Simple Schema:
	public int id;
	public string display_name;
	public string apply_floating_text;
	public string icon_image;
	public string prefab;
	public string prefab_2d;
	public string animation_in;
	public string animation_tick;
	public string animation_out;
	public string description;
	public string gde_notes;
	public boolean is_detrimental;
	public boolean is_beneficial;
	public boolean is_cleansable;
	public int max_stacks;
	public String prefab_triggered;
	public String proc_effect;
	public String prefab_triggered_position;
	public string animation_fail;
	public string material;
	public String prefab_position;
 */
[Serializable]
public class GSEffectType : GSStaticData<GSEffectType>
{
	public EffectType type;
	public StatType statAffected;
    public bool isBeneficial;
    public bool isDetrimental;
    public bool isCleansable;
    public bool isStealable;
	
	public string displayName;
	public string applyFloatingText;
	public string description;
	public string iconImage;
	public string prefab;
    public string prefab2d;
	public string animationIn;
	public string animationTick;
	public string animationOut;
	public string animationFail;
	public string prefabTriggered;
	public string procEffect;
    public PrefabPosition prefabTriggeredPosition;
	public string material;
    public PrefabPosition prefabPosition;
    /// <summary>
    /// -1 unless the data row sets a value.
    /// </summary>
    public int maxStacks = -1;
    public bool canCallOutFailedChances;
    public bool useUnscaledBossHp;


    /// <summary>
    /// Static and shared by every lookup. It is built on the first AllByType call and dropped by
    /// ClearCache.
    /// </summary>
    [JsonIgnore]
    private static Dictionary<EffectType, List<GSEffectType>> _byType = null;

    /// <summary>
    /// Returns null, not an empty list, for a type with no rows. The returned list is the cached
    /// one, so changing it changes later results.
    /// </summary>
    public static List<GSEffectType> AllByType( EffectType type )
    {
        if ( _byType == null )
        {
            _byType = new Dictionary<EffectType, List<GSEffectType>>( data.Count );
            foreach ( GSEffectType obj in data.Values )
            {
                if ( !_byType.ContainsKey( obj.type ) )
                    _byType[obj.type] = new List<GSEffectType>(  );

                _byType[obj.type].Add( obj );
            }
        }

        if ( !_byType.ContainsKey( type ) )
            return null;

        return _byType[type];
    }

    /// <summary>
    /// Returns the first row in the order data.Values yielded when the cache was built, or null.
    /// </summary>
    public static GSEffectType FirstByType(EffectType type)
    {
        List<GSEffectType> items = AllByType(type);
        if (items != null && items.Count > 0)
            return items[0];

        return null;
    }

	public override void ClearCache()
	{
		base.ClearCache();
		_byType = null;
	}

    public GSEffectType()
    {

    }

    /// <summary>
    /// Json.NET writes enums as numbers by default, so keep these values fixed if stored data holds
    /// them.
    /// </summary>
    [Serializable]
    public enum PrefabPosition
    {
        Transform = 0,
        Overhead = 1,
        MidMarker = 2,
        MidMarkerCameraFacing = 3
    }
}
