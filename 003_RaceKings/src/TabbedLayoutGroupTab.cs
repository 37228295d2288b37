using UnityEngine;
using UnityEngine.UI;

//This class makes the tabs aware that there are different states that they can enter and will happen when the tab is pressed
public class TabbedLayoutGroupTab : Button {

    public string Identifier;

    /// <summary>
    /// True if any argument equals Identifier. With no arguments, the result is false.
    /// </summary>
    public bool CompareIdentifier(params string[] args)
    {
        foreach(string arg in args)
        {
            if (string.Equals(arg, Identifier))
                return true;
        }
        return false;
    }

}
