/*
 * Wraps one boolean flag in a class, so every holder of an instance sees the same value.
 */
using UnityEngine;
public class CoroutineCancel
{
    /// <summary>
    /// Starts false, and nothing in this class changes it.
    /// </summary>
    public bool Cancel = false;
}
