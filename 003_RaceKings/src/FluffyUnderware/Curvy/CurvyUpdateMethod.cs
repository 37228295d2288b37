/*
 * Lists three options named after Unity's Update, LateUpdate and FixedUpdate callbacks, with
 * values 0 to 2.
 */
using UnityEngine;

namespace FluffyUnderware.Curvy
{
    public enum CurvyUpdateMethod
    {
        Update,
        LateUpdate,
        FixedUpdate
    }
}
