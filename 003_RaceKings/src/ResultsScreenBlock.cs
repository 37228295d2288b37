/*
 * By default a block holds the sequence for two seconds; subclasses override Run.
 */
using System.Collections;
using UnityEngine;

public class ResultsScreenBlock : MonoBehaviour
{
    virtual public IEnumerator Run()
    {
        yield return new WaitForSeconds(2.0f);
    }
}
