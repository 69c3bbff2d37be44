/*
 * Serializable record of the guidance topics that were shown, completed or dismissed, kept as
 * three lists in which the Mark, Dismiss and Complete guards store each topic at most once.
 * ShouldOffer returns false for a topic found in any of the three lists.
 */
using System;
using System.Collections.Generic;

/// <summary>已演示/完成的内置教程进度</summary>
[Serializable]
public class GuidanceProgress
{
    public List<GuidanceTopic> Shown = new List<GuidanceTopic>();
    public List<GuidanceTopic> Completed = new List<GuidanceTopic>();
    public List<GuidanceTopic> Dismissed = new List<GuidanceTopic>();

    /// <summary>
    /// Replaces any list left null, for example after deserialization, so the Contains calls below
    /// never run on null.
    /// </summary>
    public void Normalize()
    {
        Shown = Shown ?? new List<GuidanceTopic>();
        Completed = Completed ?? new List<GuidanceTopic>();
        Dismissed = Dismissed ?? new List<GuidanceTopic>();
    }

    /// <summary>已展示、完成或跳过后不再提供。</summary>
    public bool ShouldOffer(GuidanceTopic topic) => !Shown.Contains(topic) && !Completed.Contains(topic) && !Dismissed.Contains(topic);
    public void MarkShown(GuidanceTopic topic) { if (!Shown.Contains(topic)) Shown.Add(topic); }
    public void Dismiss(GuidanceTopic topic) { if (!Dismissed.Contains(topic)) Dismissed.Add(topic); }
    public void Complete(GuidanceTopic topic) { if (!Completed.Contains(topic)) Completed.Add(topic); }
}
