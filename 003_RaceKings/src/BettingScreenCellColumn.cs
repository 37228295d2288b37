/*
 * Holds a column of betting-table cells and turns every one of them off when reset.
 */
using System.Collections.Generic;
using UnityEngine;

public class BettingScreenCellColumn : MonoBehaviour
{
    public List<BettingScreenCell> Cells;

    public void Reset()
    {
        for (int i = 0; i < this.Cells.Count; ++i)
        {
            if (this.Cells[i] == null)
            {
                Debug.LogError(Topic.UI, "ERROR! The {0} column contains one or more null values!", this.gameObject.name);
                // Skipping a null slot lets the remaining cells still be cleared.
                continue;
            }

            this.Cells[i].Enable(false);
        }
    }
}
