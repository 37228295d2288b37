/*
 * A car's price in the hard currency, defaulting to 100 and shown as "$100G".
 */
using UnityEngine;


[DebuggableClass(DebugPanelFlags.EditAllPublicFields)]
public class CarValue
{
	public int Hard = 100;

	public override string ToString()
	{
		return string.Format("${0}G", Hard);
	}
}
