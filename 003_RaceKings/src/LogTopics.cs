using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Object = UnityEngine.Object;


// Shows a debug UI for configuring which debug channels are enabled.
//
// Decided against asset labels because it had no tree view (small number of logging topics, so
// buttons and/or sections made more sense) and we can specify defaults in a TextAsset.
[DebuggableClass(DebugPanelFlags.StaticOnly)]
public static class LogTopics
{
  /// <summary>
  /// DrawToggles divides by areaWidth / minItemWidth, so the content area must be at least this
  /// wide or there are zero columns.
  /// </summary>
  private const int MinColumnWidth = 200;

  // Text box with word wrap enabled.
  private static GUIStyle WrappedText;

  // Loaded from file expected to be in the project loadable via Resources.Load("DebugTopics.txt").
  private static TopicList DefaultTopics;

  // LocalSettings holds a string[] of DefaultTopics, plus/minus changes.
  private static List<string> LocalStrings;

  private static bool Modified;

  private static bool VisualLog;

  // We save to local settings.
  private static LocalSettings Settings;

  [PublicAPI]
  public static string StringToHighlight = string.Empty;

  [DebugPanelInit]
  private static void Init()
  {
    Settings = new LocalSettings("LogTopics");
    // Settings must be assigned first, because SetVisualLog writes the value back and saves.
    SetVisualLog(Settings.GetBool("VisualLog", false));
    // The null checks keep already loaded topics if Init runs again.
    if (DefaultTopics == null)
    {
      DefaultTopics = new TopicList();
      DefaultTopics.LoadDefaults("DebugTopics");
    }
    if (LocalStrings == null)
    {
      TopicList localTopics = new TopicList();
      // The baseline is the defaults with saved overrides applied. The '*' marks and Revert
      // compare against it.
      localTopics.LoadDefaults("DebugTopics");
      localTopics.ApplyOverrides();
      LocalStrings = TopicsToStrings(localTopics);
    }
  }

  [DebugPanelManualGUI]
  private static void RenderDebugPanel()
  {
    // GUI.skin is only usable during GUI calls, so the style is built lazily here rather than in
    // Init.
    GuiInit();

    // Help.
    string message = string.Format("Defaults for the build are in the read-only {0} resource. Overrides are saved locally to device (via PlayerPrefs).",
      "DebugTopics".Quote());
    GUILayout.Label(message, WrappedText);

    TopicList current = Debug.Topics;
    using (new GuiHorizontal())
    {
      // Save.
      using (new GuiEnable(Modified))
      {
        if (GUILayout.Button("Save"))
        {
          // Save to PlayerPrefs.
          current.SaveOverrides();
          // The saved topics become the new baseline, so the '*' marks clear from the next frame.
          LocalStrings = TopicsToStrings(current);
        }
        if (GUILayout.Button("Revert"))
        {
          Debug.SetTopics(TopicList.Parse(LocalStrings));
        }
      }

      // Defaults.
      using (new GuiEnable(!current.Equals(DefaultTopics)))
      {
        if (GUILayout.Button("Defaults"))
        {
          Debug.SetTopics(DefaultTopics);
        }
      }

      // Clear.
      using (new GuiEnable(!(current.Count == 1 && current.Contains(Topic.Error))))
      {
        if (GUILayout.Button("Clear"))
        {
          Debug.ResetTopics();
        }
      }

      // All.
      using (new GuiEnable(current.Count <= EnumUtils.Count<Topic>()))
      {
        if (GUILayout.Button("All"))
        {
          Debug.SetAllTopics();
        }
      }

      GUILayout.FlexibleSpace();
      GUILayout.Label("* = modified");
    }

    // Toggles for each possible topic.
    Modified = DrawToggles(LocalStrings, (int) DebugPanel.ContentWidth, MinColumnWidth);

    DebuggableClassRenderer.DrawDivider();

    // Visual logging.
    bool visualLog = GUILayout.Toggle(VisualLog, "Show logs on screen");

    // SetVisualLog creates or destroys GUILog and saves settings, so it is only called when the
    // toggle changes.
    if (visualLog != VisualLog)
    {
      SetVisualLog(visualLog);
    }
  }

  public static bool DrawToggles(List<string> defaultTopics, int areaWidth, int minItemWidth)
  {
    // Calculate columns.
    RectOffset margin = GUI.skin.toggle.margin;
    int xMargin = Math.Max(margin.left, margin.right);
    Topic[] allTopics = EnumUtils.GetValues<Topic>();
    int count = allTopics.Length;
    // Example: areaWidth 650 and minItemWidth 200 give 3 columns 216 wide. With 10 topics that is
    // 4 rows.
    int columns = areaWidth / minItemWidth;
    int rows = (count + columns - 1) / columns;  // Calculate which is enough to accommodate remaining.
    int columnWidth = areaWidth / columns;

    // Calculate width for each label within the column.
    // We pad the ends to ensure that borders show for all columns.
    GUILayoutOption width = GUILayout.Width(columnWidth - xMargin);
    bool anyModified = false;
    for (int row = 0; row < rows; ++row)
    {
      using (new GuiHorizontal())
      {
        for (int column = 0; column < columns; ++column)
        {
          // Topics fill down each column first. With 4 rows, column 1 starts at index 4.
          int index = rows*column + row;
          if (index >= count)
          {
            // Empty labels pad the last column so every row keeps the same cells.
            GUILayout.Label(string.Empty, width);
          }
          else
          {
            anyModified |= DrawToggle(defaultTopics, allTopics[index], width);
          }
        }
      }
    }
    return anyModified;
  }

  private static List<string> TopicsToStrings(TopicList topics)
  {
    List<string> strings = new List<string>();
    foreach (Topic topic in topics)
    {
      strings.Add(topic.ToString());
    }
    return strings;
  }

  private static void GuiInit()
  {
    if (WrappedText != null)
    {
      return;
    }
    WrappedText = new GUIStyle(GUI.skin.label);
    WrappedText.wordWrap = true;
  }

  private static bool DrawToggle(List<string> defaultTopics, Topic topic, GUILayoutOption width)
  {
    string name = topic.ToString();
    // Matching is a case-insensitive substring test.
    bool highlight = !string.IsNullOrEmpty(StringToHighlight) &&
                     name.ToLower().Contains(StringToHighlight.ToLower());
    using (new GuiColour(highlight ? Color.green : Color.white, GuiColour.Mode.Replace))
    {
      // We display * next to topics that are modified from their defaults.
      bool defaultEnabled = defaultTopics.Contains(topic.ToString());
      bool enabled = Debug.Enabled(topic);
      // Compared against the local baseline passed in, which may differ from DefaultTopics.
      bool modified = defaultEnabled != enabled;

      // NB: Prefix is for breathing space between toggle box and label.
      bool localEnabled = GUILayout.Toggle(enabled, " " + name + (modified ? "*" : string.Empty), width);

      // Modify rather than Set so that we attach to the logging results.
      if (localEnabled)
      {
        if (!enabled)
        {
          Debug.Enable(topic);
        }
      }
      else if (enabled)
      {
        Debug.Disable(topic);
      }
      return modified;
    }
  }

  // Finds any existing instance of the topic in |topics| and ensures that its state matches
  // |enabled|. If no existing instance exists, one is added (maintaining alphabetical order).
  // |index| is incremented if we insert before the existing index.
  private static void ApplyOverride(string topic, bool enabled, DebugTopicList topics, ref int index)
  {
    while (index < topics.Count)
    {
      int cmp = topics[index].CompareTo(topic);
      if (cmp == 0)
      {
        // Note when |enabled| = true, DebugTopicList ensures that last one wins (overrides first).
        if (!enabled)
        {
          // Remove an override and rely on PlayerPrefs defaults.
          topics.RemoveAt(index);
        }
        break;
      }
      if (cmp > 0)
      {
        if (enabled)
        {
          // Add an override.
          topics.Insert(index, topic);
        }
        break;
      }
      index++;
    }
  }

  // Turns visual logging on/off.
  private static void SetVisualLog(bool visualLog)
  {
    if (visualLog)
    {
      GUILog.Create();
    }
    else
    {
      GUILog.Destroy();
    }
    VisualLog = visualLog;
    Settings.SetBool("VisualLog", VisualLog);
    Settings.Save();
  }
}
