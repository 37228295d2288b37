using System;
using System.Collections.Generic;

public class Team
{
    public string Id;
    public string Name = String.Empty;
    public string Message = String.Empty;
    public string AdminId;
    public bool Locked;
    public List<TeamMember> Members;

    public int MemberCount
    {
        get { return Members != null ? Members.Count : 0; }
    }

    public bool IsAdmin
    {
        get { return !string.IsNullOrEmpty(AdminId) && AdminId == ProfileManager.PlayerProfile.UserID; }
    }

    public override string ToString()
    {
        return string.Format("Id: {0}, Name: {1}, Members: {2}", Id ?? string.Empty, Name ?? string.Empty, MemberCount);
    }
}
