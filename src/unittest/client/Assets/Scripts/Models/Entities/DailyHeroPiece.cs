/*
 * Plain data holders that pair resetTS with either a bIDs array or one bID.
 */
using System.Security.Cryptography;
public class DailyHeroPiece
{
    public int resetTS;
    public int[] bIDs;
}


/*
//New daily hero
*/
public class DailyHeroPieceNew
{
    public int resetTS;
    public int bID;
}
