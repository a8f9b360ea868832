/// <summary>
/// The on-screen debug log that D.LogToScreen writes to.
/// </summary>
public interface IDebugCanvas
{
	void addText(string text);
}
