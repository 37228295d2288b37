/*
 * Fits y = a·x² + b·x + c through exactly three points and checks the fit. CalculateCoefficients
 * solves for the coefficients in double from the points' floats and returns false with all three
 * at zero when the x values make the system unsolvable; ValidateCoefficients then recomputes y at
 * each given x with CalculateYVector and compares it against the given y. The private Test and
 * TestRandom routines feed in points generated from random coefficients.
 */
using UnityEngine;

// based on code from here: http://stackoverflow.com/questions/717762/how-to-calculate-the-vertex-of-a-parabola-given-three-points
public static class Quadratic {

  /// <summary>
  /// Example: a = 1, b = 2, c = 3 at x = 2 gives 4 + 4 + 3 = 11.
  /// </summary>
  public static float CalculateY(float x, float a, float b, float c)
  {
      return (a * x * x + b * x + c);
  }

  public static Vector2 CalculateYVector(float x, float a, float b, float c)
  {
      return new Vector2(x, CalculateY(x, a, b, c));
  }

  // NB: Epsilon is percentage of total distance that you allow the new Y's to be within the 'true' list
  public static bool ValidateCoefficients(Vector2[] threePoints, float a, float b, float c, float epsilon)
  {
      Vector2[] checkPoints = new Vector2[3];

      // Only the x of each point is reused; the recomputed y is what gets compared with the given
      // y.
      checkPoints[0] = CalculateYVector(threePoints[0].x, a, b, c);
      checkPoints[1] = CalculateYVector(threePoints[1].x, a, b, c);
      checkPoints[2] = CalculateYVector(threePoints[2].x, a, b, c);

      // NB: Can use for Mathf.Approximately for float precision comparison here
      // https://docs.unity3d.com/ScriptReference/Mathf.Approximately.html
      bool bOK0 = Approximately(threePoints[0].y, checkPoints[0].y, epsilon);
      Debug.Log(bOK0 ? Severity.Info : Severity.Warning, Topic.Quadratic, "Point 0 ok? [{0}] ({1}, {2}) -> y:{3} (regenerated)", bOK0, threePoints[0].x, threePoints[0].y, checkPoints[0].y);
      bool bOK1 = Approximately(threePoints[1].y, checkPoints[1].y, epsilon);
      Debug.Log(bOK1 ? Severity.Info : Severity.Warning, Topic.Quadratic, "Point 1 ok? [{0}] ({1}, {2}) -> y:{3} (regenerated)", bOK1, threePoints[1].x, threePoints[1].y, checkPoints[1].y);
      bool bOK2 = Approximately(threePoints[2].y, checkPoints[2].y, epsilon);
      Debug.Log(bOK2 ? Severity.Info : Severity.Warning, Topic.Quadratic, "Point 2 ok? [{0}] ({1}, {2}) -> y:{3} (regenerated)", bOK2, threePoints[2].x, threePoints[2].y, checkPoints[2].y);

      bool bOK = bOK0 && bOK1 && bOK2;

      return bOK;
  }

  public static string DebugThreePoints(Vector2[] threePoints)
  {
      return string.Format("({0},{1}) : ({2},{3}) : ({4},{5})", threePoints[0].x, threePoints[0].y, threePoints[1].x, threePoints[1].y, threePoints[2].x, threePoints[2].y);
  }

  public static bool CalculateCoefficients(Vector2[] threePoints, out float a, out float b, out float c)
  {
      // Outputs are zeroed first so every false return leaves a, b and c at zero.
      a = b = c = 0f;

      if (threePoints.Length < 3)
      {
          Debug.LogError(Topic.Quadratic, "You need 3 points to calculate a quadratic. There are only: {0}", threePoints.Length);
          return false;
      }

      // More than three points is logged as an error but the solve continues with the first three
      // only.
      if (threePoints.Length > 3)
      {
          Debug.LogError(Topic.Quadratic, "You need precise 3 points to calculate a quadratic. You have supplied too many: {0}", threePoints.Length);
      }

      // Zero whenever two x values coincide. Worked example with (0,1), (1,2), (2,5): denomA =
      // (0−2)(1−0) + (1−0)(4−0) = 2, and the numerator for a is (2−1)(0−2) + (5−1)(1−0) = 2, so a
      // = 1.
      double denomA = (threePoints[0].x - threePoints[2].x) * (Mathf.Pow(threePoints[1].x, 2) - Mathf.Pow(threePoints[0].x, 2))
          + (threePoints[1].x - threePoints[0].x) * (Mathf.Pow(threePoints[2].x, 2) - Mathf.Pow(threePoints[0].x, 2));

      if (denomA == 0)
      {
          Debug.LogError(Topic.Quadratic, "Zero denominator to calculate 'a' from: {0}", DebugThreePoints(threePoints));
          return false;
      }

      double denomB = threePoints[1].x - threePoints[0].x;

      if (denomB == 0)
      {
          Debug.LogError(Topic.Quadratic, "Zero denominator to calculate 'b'");
          return false;
      }

      double a00 = ((threePoints[1].y - threePoints[0].y) * (threePoints[0].x - threePoints[2].x) + (threePoints[2].y - threePoints[0].y) * (threePoints[1].x - threePoints[0].x)) / (denomA);
      // Continuing the example: b = ((2−1) − 1·(1−0)) / (1−0) = 0, and c = 1 − 0 − 0 = 1,
      // recovering y = x² + 1.
      double b0 = ((threePoints[1].y - threePoints[0].y) - a00 * (Mathf.Pow(threePoints[1].x, 2) - Mathf.Pow(threePoints[0].x, 2))) / (denomB);
      double c0 = threePoints[0].y - a00 * Mathf.Pow(threePoints[0].x, 2) - b0 * threePoints[0].x;

      // Narrowing back to float can lose precision for large x, which the absolute tolerance in
      // ValidateCoefficients has to absorb.
      a = (float)a00;
      b = (float)b0;
      c = (float)c0;

      Debug.Log(Severity.Info, Topic.Quadratic, "denomA: [{0}], denomB: [{1}] a:b:c: {2}:{3}:{4}", denomA, denomB, a, b, c);

      return true;
  }

  static bool Approximately(float a, float b, float epsilon) {
      // Strict comparison of the absolute difference with epsilon as given, with no scaling by the
      // size of the values.
      return Mathf.Abs(b - a) < epsilon;
  }

  static void Test(float a, float b, float c)
  {
      Vector2[] testPoints = new Vector2[3];

      // Each y is computed from the chosen coefficients, so all three points lie on a known
      // parabola with x anywhere in ±100000.
      testPoints[0].x = Random.Range(-100000f, 100000f);
      testPoints[0].y = a * testPoints[0].x * testPoints[0].x + b * testPoints[0].x + c;
      testPoints[1].x = Random.Range(-100000f, 100000f);
      testPoints[1].y = a * testPoints[1].x * testPoints[1].x + b * testPoints[1].x + c;
      testPoints[2].x = Random.Range(-100000f, 100000f);
      testPoints[2].y = a * testPoints[2].x * testPoints[2].x + b * testPoints[2].x + c;


      float newA, newB, newC;
      // The solved coefficients are reported by the Info log line in CalculateCoefficients.
      CalculateCoefficients(testPoints, out newA, out newB, out newC);
  }

  static void TestRandom() {
    // Runs 100 fits with coefficients drawn from ±100000.
    for (int i = 0; i < 100; i++)
      {
          Test(Random.Range(-100000f, 100000f), Random.Range(-100000f, 100000f), Random.Range(-100000f, 100000f));
      }
  }
}
