using UnityEngine;
using System.Collections.Generic;

public class Curver : MonoBehaviour {

	/// <summary>
        /// Smoooths an array of Vector3 via Bezier Curve interpolation
        /// </summary>
        /// <param name="arrayToCurve">An array of Vector3 values that represent a discreet set of points to smooth</param>
        /// <param name="smoothness">A multiplier for both sent and returned values - if 
        /// you send 5 values and sent 1 for smoothness, you will also get 5 values. If you 
        /// send 5 values and 10 for smoothness, you get 50 values back.  
        /// </param>
        /// <returns>An array of values representing the original array passed in as a parameter smoothed
        /// by being piped through a Bezier-Spline interpolation algorithm </returns>
        public static Vector3[] MakeSmoothCurve(Vector3[] arrayToCurve, float smoothness)
        {
            int curvedLength = 0;
            int pointsLength = 0;

            // clamp smoothness...
            if (smoothness < 1.0f)
                smoothness = 1.0f;

            // Calculate how long the array will need to be to accomodate the new values
            // based on the smoothness variable, then 
            pointsLength = arrayToCurve.Length;
            // For 5 points and smoothness 10 this gives 49; the loop runs 0..49, which is 50
            // samples at t = 0, 1/49, ... 1. Empty input gives a negative capacity, which List
            // rejects.
            curvedLength = (pointsLength * Mathf.RoundToInt(smoothness)) - 1;

            List<Vector3> retVal = new List<Vector3>(curvedLength);

            float t = 0.0f;
            for (int pointInTimeOnCurve = 0; pointInTimeOnCurve < curvedLength + 1; pointInTimeOnCurve++)
            {
                t = Mathf.InverseLerp(0f, curvedLength, pointInTimeOnCurve);

                // A fresh copy each sample, because the reduction overwrites the control points in
                // place.
                List<Vector3> controlPoints = new List<Vector3>(arrayToCurve);

                for (int j = pointsLength - 1; j > 0; j--)
                {
                    for (int i = 0; i < j; i++)
                    {
                        controlPoints[i] = (1 - t) * controlPoints[i] + t * controlPoints[i + 1];
                    }
                }

                retVal.Add(controlPoints[0]);
            }

            return retVal.ToArray();
        }
}
