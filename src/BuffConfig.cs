/*
 * Per-buff settings read by BuffInstance: Duration is the default length, IsPermanent blocks every
 * duration change and timed expiry, and RenewType chooses how re-adding changes the duration.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class BuffConfig
{
    public int BuffID;
    public string BuffName;
    public BuffType BuffType;
    public float Duration;
    public bool IsPermanent;
    public int MaxLayer;
    public float BuffCoolDown;
    public BuffRenewType RenewType;
    public BuffEndType EndType;
    public GameObject BuffEffectObj;
    public List<EventBuffTriggerType> BuffRemoveTriggerTypes;
    public bool IsBuff;
    public bool IsHideOnDisplay;
}
