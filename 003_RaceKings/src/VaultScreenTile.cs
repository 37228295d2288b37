/*
 * One vault tile with its labels, button and animator, showing added keys in two steps.
 */
using UnityEngine;
using UnityEngine.UI;

public class VaultScreenTile : MonoBehaviour
{
    [SerializeField]
    private Text KeysAdded = null;

    public Text KeyCount = null;

    public Text ButtonText = null;

    public Button Button = null;

    [SerializeField]
    private Animator TileAnimator = null;

    private int LastTotalKeyCount = 0;

    public Text ClassBlueprintsText;

    public void ShowKeysBeingAdded(int totalKeys, int numberAdded)
    {
        // Shows the count before the addition, so a total of 5 with 2 added gives x3 and +2, then
        // triggers KeyAdded. Anim_UpdateCurrentKeyValue later shows the stored total.
        LastTotalKeyCount = totalKeys;
        KeyCount.text = "x" + (totalKeys - numberAdded);
        KeysAdded.text = "+" + numberAdded;

        TileAnimator.SetTrigger("KeyAdded");
    }

    public void Anim_UpdateCurrentKeyValue()
    {
        KeyCount.text = "x" + LastTotalKeyCount;
    }

    public void SetClassesForBlueprints(string firstClass, string secondClass)
    {
        ClassBlueprintsText.text = Language.Format("TEXT_VAULT_SCREEN_CLASS_BLUEPRINTS_TEXT", firstClass, secondClass);
    }

    /// <summary>
    /// Lets a tile be passed wherever a Button is expected.
    /// </summary>
    public static implicit operator Button(VaultScreenTile tile)
    {
        return tile.Button;
    }
}
