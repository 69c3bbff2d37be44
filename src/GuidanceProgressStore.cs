/*
 * Reads guidance progress stored in the game save and reports finished topics. Get lazily creates
 * and normalizes the progress on the save data. Complete records a topic and sends a
 * GuidanceCompletedEvent, sending the event even when no save exists. Crafted compares an item's
 * affix lines from Describe before and after crafting, then sends the difference as a localized
 * summary in the completion detail.
 */
using System.Linq;

/// <summary>读写进度并生成合成步骤结果</summary>
public static class GuidanceProgressStore
{
    public static GuidanceProgress Get()
    {
        GameSaveData data = QFramework.Architecture<GameCore>.Interface.GetModel<GameCoreModel>().GameSaveData;
        if (data == null)
        {
            // No save is loaded yet; callers use ?., so Complete still sends its event without
            // recording anything.
            return null;
        }
        data.Guidance = data.Guidance ?? new GuidanceProgress();
        data.Guidance.Normalize();
        return data.Guidance;
    }

    /// <summary>记录完成并广播事件。</summary>
    public static void Complete(GuidanceTopic topic, string detail = null)
    {
        Get()?.Complete(topic);
        QFramework.Architecture<GameCore>.Interface.SendEvent(new GuidanceCompletedEvent
        {
            Topic = topic,
            Detail = detail
        });
    }

    /// <summary>合成后输出变更摘要；未变化时也给予明确反馈。</summary>
    public static void Crafted(Item item, string before)
    {
        // Only potions and eggs produce a craft summary; other items complete no topic here.
        if (item is not (Potion or Egg))
        {
            return;
        }

        string after = Describe(item);
        string text = GuidanceView.Text("Guide_CraftResult");
        if (before == after)
        {
            text += "\n" + GuidanceView.Text("Guide_NoAffixChange");
        }
        else
        {
            // Both snapshots are split on the separator that Describe uses, with blanks dropped,
            // and then set-differenced both ways to find removed and added lines; Except also
            // discards duplicates.
            string[] oldLines = (before ?? string.Empty).Split('\u001F').Where(s => s.Length > 0).Except(after.Split('\u001F').Where(s => s.Length > 0)).ToArray();
            string[] newLines = after.Split('\u001F').Where(s => s.Length > 0).Except((before ?? string.Empty).Split('\u001F').Where(s => s.Length > 0)).ToArray();
            // Only the first removed line and the first added line are shown, with a dash for an
            // empty side; for example, replacing one prefix shows the old prefix and then the new
            // one.
            text += "\n" + GuidanceView.Text("Guide_Before") + ": " + (oldLines.Length == 0 ? "—" : oldLines[0].Trim()) +
                "\n" + GuidanceView.Text("Guide_After") + ": " + (newLines.Length == 0 ? "—" : newLines[0].Trim());
            // When either side has more than one change, a note is added instead of listing the
            // rest.
            if (oldLines.Length > 1 || newLines.Length > 1)
            {
                text += "\n" + GuidanceView.Text("Guide_MoreChanges");
            }
        }

        Complete(item is Potion ? GuidanceTopic.PotionCraft : GuidanceTopic.EggCraft, text);
    }

    public static string Describe(Item item)
    {
        var lines = new System.Collections.Generic.List<string>();
        ItemManageSystem system = QFramework.Architecture<GameCore>.Interface.GetSystem<ItemManageSystem>();
        if (item is IHasPrefix prefixItem)
        {
            foreach (StatsEntry entry in prefixItem.GetPrefixStatsEntries())
            {
                lines.Add(system.GetStatsEntryString(entry, StatsPositionType.Prefix, item, false));
            }
        }

        if (item is IHasSuffix suffixItem)
        {
            foreach (StatsEntry entry in suffixItem.GetSuffixStatsEntries())
            {
                lines.Add(system.GetStatsEntryString(entry, StatsPositionType.Suffix, item, false));
            }
        }

        // Joined with U+001F, the separator that Crafted splits on; an item with no affixes yields
        // an empty string.
        return string.Join("\u001F", lines);
    }
}
