/*
 * Pairs a field's name with a readable text describing its change.
 */
using UnityEngine;

public class ChangedField
{
    public string Name;
    public string Description;
}
