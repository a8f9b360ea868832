/*
 * A static data row holding a tooltip's image name, header text and body text.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;


[Serializable]
public class GSTooltip : GSStaticData<GSTooltip> {
	public string image;
	public string headerText = "";
	public string infoText = "";
}
