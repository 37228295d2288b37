using System;

public class FoundTeam
{
    public string Id;
    public string Name = String.Empty;
    public string Message = String.Empty;

    public override string ToString()
    {
        return string.Format("Id: {0}, Name: {1}", Id ?? string.Empty, Name ?? string.Empty);
    }
}
