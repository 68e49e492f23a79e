/*
 * Holds the player's stored options. The constructor fills in defaults and ignores its int
 * argument.
 */
using System;
using UnityEngine;

[Serializable]
public class OthersInfo
{
    public bool isSound, isMusic, useControlLeftHand;
    public string typeControl, quality;

    public OthersInfo(int value)
    {
        isSound = true;
        isMusic = true;
        useControlLeftHand = false;

        typeControl = "PadShootAutoAim";
        quality = "Medium";
    }
}
