using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The on-screen debug log: init() makes it the target of D.LogToScreen and keeps it across scenes.
/// </summary>
public class DebugCanvasManager : MonoBehaviour, IDebugCanvas
{
	public Text logText;
	public int maxLines = 20;

	private List<string> lines = new List<string>();

	public void init()
	{
		D.dcm = this;
		DontDestroyOnLoad(gameObject);
	}

	public void addText(string text)
	{
		lines.Add(text);
		if (lines.Count > maxLines)
		{
			lines.RemoveAt(0);
		}
		if (logText != null)
		{
			logText.text = string.Join("\n", lines.ToArray());
		}
	}

	private void OnDestroy()
	{
		if (ReferenceEquals(D.dcm, this))
		{
			D.dcm = null;
		}
	}
}
