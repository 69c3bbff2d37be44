using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The scene's guidance options and the lessons it can demonstrate: each lesson points from a
/// source area to its target.
/// </summary>
public class GuidanceSettings : MonoBehaviour
{
    public static GuidanceSettings Current;

    public bool PermanentHints = true;
    public bool InteractiveLessons = true;
    public List<GuidanceLesson> Lessons = new List<GuidanceLesson>();

    private void Awake()
    {
        Current = this;
    }

    private void OnDestroy()
    {
        if (Current == this) Current = null;
    }

    public GuidanceLesson Find(GuidanceTopic topic)
    {
        return Lessons.Find(l => l.Topic == topic);
    }
}

[Serializable]
public class GuidanceLesson
{
    public GuidanceTopic Topic;
    public RectTransform Source;
    public RectTransform Target;
}
