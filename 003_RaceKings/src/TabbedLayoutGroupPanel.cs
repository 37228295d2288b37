/*
 * Base component for a tabbed group's panel. TabbedLayoutGroup calls Focused each time it updates
 * its panels, and the panel records which tab it has focused and which it had before. Refresh is
 * an empty virtual hook, and CompareIdentifier matches the panel's Identifier against any of the
 * given strings.
 */
using UnityEngine;

public class TabbedLayoutGroupPanel : MonoBehaviour
{
    public string Identifier;

    [HideInInspector]
    public TabbedLayoutGroup ParentTabbedLayoutGroup;

    private bool PanelIsFocused = false;
    [HideInInspector]
    public int TabIndexFocused = -1;
    [HideInInspector]
    public int LastTabIndexFocused = -1;
    
    public virtual void Focused(bool focused, int tabIndex)
    {
        //if we aren't changing focus state, and the tab is the same, don't do anything
        if (focused == PanelIsFocused && tabIndex == TabIndexFocused)
            return;

        // For example, going from focused on tab 1 to unfocused leaves LastTabIndexFocused at 1
        // and TabIndexFocused at -1.
        LastTabIndexFocused = TabIndexFocused;

        if (focused == false)
        {
            TabIndexFocused = -1;
        }
        else
        {
            TabIndexFocused = tabIndex;
        }

        PanelIsFocused = focused;
    }

    public virtual void Refresh()
    {
    }

    public bool CompareIdentifier(params string[] args)
    {
        foreach (string arg in args)
        {
            // string.Equals compares ordinally and case-sensitively, and an empty argument list
            // returns false.
            if (string.Equals(arg, Identifier))
                return true;
        }
        return false;
    }
}
