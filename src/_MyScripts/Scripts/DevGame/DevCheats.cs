using UnityEngine;
using DB;

public class DevCheats
{
#if TALDAVIO_DEVELOPMENT
    public static bool devEasyCombat = false;
	public static bool devHardCombat = false;
	public static bool devToughHeroes = false;
	public static bool devFriendlyHeroes = false;
	public static int  devFriendBoost = 0;
	public static bool ignoreSocialLinks = false;
#else
	public static bool devEasyCombat = false;
	public static bool devHardCombat = false;
	public static bool devToughHeroes = false;
	public static bool devFriendlyHeroes = false;
	public static int  devFriendBoost = 0;
	public static bool ignoreSocialLinks = false;
#endif
}
