/*
 * Component set to run in edit mode; it holds only a private spline field.
 */
using UnityEngine;


[ExecuteInEditMode]
public class CarEditor : MonoBehaviour
{
    private CurvySpline Spline;
}
