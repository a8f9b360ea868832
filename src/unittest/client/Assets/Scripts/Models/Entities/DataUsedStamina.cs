/// <summary>
/// Holds a stamina type, the amount used and an elapsed time; the constructor takes the type before
/// the amount.
/// </summary>
public class DataUsedStamina
{
	public int amountUsed;
	public int staminaType;
	public long elapsedTime;

	public DataUsedStamina(int staminaType, int amountUsed, long elapsedTime)
	{
		this.amountUsed = amountUsed;
		this.staminaType = staminaType;
		this.elapsedTime = elapsedTime;
	}
}
