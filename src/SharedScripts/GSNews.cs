/*
 * Static data row linking a schedule item to a news image and text.
 */
using UnityEngine;
using Core;
using System;

[Serializable]
public class GSNews : GSStaticData<GSNews>
{
    public string scheduleItemID;
    public string image;
    public string text;

    public GSNews()
    {

    }
}
