using UnityEngine;

/// <summary>
/// Purpose:
///     Class to update the onscreen shield depending on the scale of the squad that has this shield.
///
/// </summary>
public class ShieldRadiusScript : MonoBehaviour
{
    public	float	_radius;					// Radius of the sheild
	public 	float	_ellipticalDegree = 1.0f;   // Supplemental measure for getting the flat top look to the protective globe


	float _height
	{
		get { return _radius * _ellipticalDegree; }
	}

	float _width
	{
		get { return _radius; }
	}

	/// <summary>
	/// Awake for Unity
	/// Apply the elliptical degree to the scale of the sheild while playing
	/// </summary>
	void Awake()
	{
        if (Application.isPlaying)
        { 
		    // Only Z takes the elliptical degree, while X and Y reset to 1, so the globe flattens
		    // along local Z.
		    transform.localScale = new Vector3(1.0f, 1.0f, _ellipticalDegree);
        }
	}
    private void OnDrawGizmos()
    {
        GizmoDraw();
    }

    private void OnDrawGizmosSelected()
    {
        GizmoDraw();
    }

    void GizmoDraw()
    {
        // Uses only the X scale, so the gizmo does not show the elliptical Z scale.
        Gizmos.DrawWireSphere(transform.position, _radius * transform.lossyScale.x);
    }
	
	/// <summary>
	/// At least 6 points are used. The array holds numPoints+1 entries, with the last repeating the
	/// first to close the loop: 50 points give 7.2° steps and 51 entries. Local x = length·sin and
	/// z = height·cos, then converted to world space.
	/// </summary>
	public static Vector3[] PlotEllipse(float height, float length, Transform transform, int numPoints = 50) 
	{
		if (numPoints < 6)
			numPoints = 6;
		
		Vector3 origin = new Vector3(0.0f, 0.0f, height);
		Vector3 pointA = new Vector3(length, 0.0f, 0.0f);
		Vector3[] points = new Vector3[numPoints + 1];
		float theta = 360.0f / numPoints;
		for (int i = 0; i < numPoints; i++) 
		{
			float angle = theta * i * Mathf.Deg2Rad;
			points[i] = transform.TransformPoint(new Vector3(
				(origin.x * Mathf.Cos(angle) + pointA.x * Mathf.Sin(angle)), 
				0.0f, 
				(origin.z * Mathf.Cos(angle) + pointA.z * Mathf.Sin(angle))));
		}
		points[points.Length - 1] = points[0];  // Last point close to Fist point
		
		return points;
	}
}
