/*
 * Holds a team member's display name and id, which ToString prints with null values shown as
 * empty.
 */
using System;

public class TeamMember
{
    public string displayName = String.Empty;
    public string id = String.Empty;
        
    public TeamMember()
    { }

    public override string ToString()
    {
        return string.Format("displayName: {0}, id: {1}", displayName ?? string.Empty, id ?? string.Empty);
    }
}
