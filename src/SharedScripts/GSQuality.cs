/*
 * Chooses a rendering quality level for the device, using static profiles matched by device model
 * or GPU name, unless a forced level is set.
 */
using System;

using UnityEngine;
using Core;

/*
  id = profile id
  model_name = PSID/PS1
  gpu_name = PS
  quality = High/Medium/Low
  */

[System.Serializable]
public class GSQuality : GSStaticData<GSQuality>
{
    public string gpuName = string.Empty;
    public string modelName = string.Empty;
    public string quality = string.Empty;

    private static readonly string HIGH_QUALITY = "High";

    public static int s_ForcedQuality = -1;

    // Returns the default quality for the device and a debug log to display the decision process
    public static int GetDeviceQuality( out string log )
    {
        // Any non-negative forced value skips profile matching entirely.
        if ( s_ForcedQuality >= 0 )
        {
            log = "Quality level forced.";
            return s_ForcedQuality;
        }

        foreach ( GSQuality qualityProfile in data.Values )
        {
            // A profile matches when its non-empty model name equals SystemInfo.deviceModel or its
            // non-empty GPU name equals SystemInfo.graphicsDeviceName. Empty fields never match.
            bool match = ( !Str.IsEmpty( qualityProfile.modelName ) && Str.Equals( qualityProfile.modelName, SystemInfo.deviceModel ) )
                      || ( !Str.IsEmpty( qualityProfile.gpuName ) && Str.Equals( qualityProfile.gpuName, SystemInfo.graphicsDeviceName ) );

            if ( match )
            {
                log = "Quality level found (ID: \"" + qualityProfile.id + "\" GPU: \"" + qualityProfile.gpuName + "\" Model: \"" + qualityProfile.modelName + "\" + Quality: \"" + qualityProfile.quality + "\").";
                // The first matching profile found by enumeration wins. "High" maps to 1 and every
                // other quality string maps to 0.
                return Str.Equals( qualityProfile.quality, HIGH_QUALITY ) ? 1 : 0;
            }
        }

        log = "Quality level set to default.";
        return 0;
    }

}
