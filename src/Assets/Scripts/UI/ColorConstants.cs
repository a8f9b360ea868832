/// <summary>
/// Holds the shared UI colors, each parsed once from an RGBA hex string when the class is first
/// used. It also has two property-driven lookups. RarityColor builds and caches one color per
/// rarity level from GSProperties entries. GetAffinityColor reads an affinity's color from
/// GSProperties on every call. Both lookups go through Unity's HTML color parser, as FromHex does.
/// </summary>
public static class ColorConstants {

    public static readonly UnityEngine.Color buttonYellow = FromHex( "#DFA206FF" );
    public static readonly UnityEngine.Color buttonBlue = FromHex( "#247EB5FF" );
    public static readonly UnityEngine.Color buttonGreen = FromHex( "#15AB1BFF" );
    public static readonly UnityEngine.Color buttonGrey = FromHex( "#646464FF" );
    public static readonly UnityEngine.Color buttonRed = FromHex( "#D90019FF" );

    public static readonly UnityEngine.Color expPurple = FromHex( "#833BCDFF" );
    public static readonly UnityEngine.Color rankTeal = FromHex( "#03EABEFF" );

    public static readonly UnityEngine.Color pvpTextGreen = FromHex( "#ACEA4BFF" );
    public static readonly UnityEngine.Color pvpTextRed = FromHex( "#FFA8A8FF" );

    public static readonly UnityEngine.Color skillNameYellow = FromHex( "#FFEB70FF" );

    public static readonly UnityEngine.Color upgradeArrowGreen = FromHex( "#A9E2ABFF" );
    
    public static readonly UnityEngine.Color bossDarkened = FromHex( "#363636FF" );

    public static readonly UnityEngine.Color difficultyEasy = FromHex( "#0794FFFF" );
    public static readonly UnityEngine.Color difficultyHard = FromHex( "#CC0B00FF" );
    public static readonly UnityEngine.Color difficultyDoom = FromHex( "#8800DAFF" );

    public static readonly UnityEngine.Color outOfResources = FromHex( "#E5102FFF" );

    /// <summary>
    /// Rarity color cache, filled on the first RarityColor call. Later calls reuse it, so property
    /// values read afterwards are not seen.
    /// </summary>
    private static System.Collections.Generic.List<UnityEngine.Color> _colors;

    public static UnityEngine.Color RarityColor( int rarity ) {
        if ( _colors == null ) {
            // Index 0 is white and indices 1 to 6 come from properties. For example, rarity 3
            // reads the property keyed rarityNameForNumber(3) followed by " color".
            _colors = new System.Collections.Generic.List<UnityEngine.Color>() {
                UnityEngine.Color.white,
                FromHex( GSProperties.ByIdAsString( GSCharacter.rarityNameForNumber( 1 ) + " color" ) ),
                FromHex( GSProperties.ByIdAsString( GSCharacter.rarityNameForNumber( 2 ) + " color" ) ),
                FromHex( GSProperties.ByIdAsString( GSCharacter.rarityNameForNumber( 3 ) + " color" ) ),
                FromHex( GSProperties.ByIdAsString( GSCharacter.rarityNameForNumber( 4 ) + " color" ) ),
                FromHex( GSProperties.ByIdAsString( GSCharacter.rarityNameForNumber( 5 ) + " color" ) ),
                FromHex( GSProperties.ByIdAsString( GSCharacter.rarityNameForNumber( 6 ) + " color" ) )
            };
        }
        // A negative rarity or one above 6 falls back to white instead of throwing.
        if ( _colors != null && rarity >= 0 && rarity < _colors.Count ) {
            return _colors[ rarity ];
        }
        return UnityEngine.Color.white;
    }

    public static UnityEngine.Color FromHex( string hex ) {
        UnityEngine.Color color = UnityEngine.Color.white;
        // The parse result is ignored, so unlike GetAffinityColor a bad string logs nothing.
        UnityEngine.ColorUtility.TryParseHtmlString( hex, out color );
        return color;
    }

    public static UnityEngine.Color GetAffinityColor( DB.ClassDB.Affinity affinity ) {
        // Passes the enum member's name; the string overload lowercases it to build the property
        // key.
        return GetAffinityColor( affinity.ToString() );
    }

    public static UnityEngine.Color GetAffinityColor( string affinityName ) {
        UnityEngine.Color color = UnityEngine.Color.white;
        // For example, an affinity named "Abc" reads the property "abc color".
        string hex = GSProperties.ByIdAsString( affinityName.ToLower() + " color" );
        // On a failed parse the error names both the affinity and the raw string, and the method
        // still returns whatever the parser left in color.
        if ( !UnityEngine.ColorUtility.TryParseHtmlString( hex, out color ) ) {
            UnityEngine.Debug.LogError( string.Format( "ColorConstants.GetAffinityColor: Failed getting color for affinity {0}. Couldn't parse html string {1}.", affinityName, hex ), null );
        }
        return color;
    }
}
