/*
 * Holds a threat's settings, such as trigger behaviour, buffer, threat level and effect radius, on
 * top of the collision info base, computes a center line through the object's depth, and draws all
 * of these as editor gizmos.
 */
using UnityEngine;

public class CYThreatInfo : CYCollisionInfo
{
	private bool _fixed = true;
	
	/// <summary>
	/// True has the same value as CausesDamage.
	/// </summary>
	public enum TriggerEnum : byte { DoesNothing, CausesDamage, NegatesThreat, True = CausesDamage }
	public TriggerEnum CanTrigger;
	public bool ShootGameObject = true;
	public Transform ShootThisObject;
	public float TriggerDuration;
	public float EffectRadius;
	public float ReactionTime;
	public bool Hurry = true;
	public bool Wait;
	private float _buffer;
	public override float Buffer { get { return _buffer; } set { _buffer = value; } }
	public float _threatLevel;
	public override float ThreatLevel { get { return _threatLevel; } set { _threatLevel = value; } }
	public override bool Fixed { get { return _fixed; } set { _fixed = value; } }
	private bool _active;
	public override bool ActiveThreat { get { return _active; } set { _active = value; } }
	
	private Vector3 _centerlineOrigin = Vector3.zero;
	private Vector3 _centerlineDirection = Vector3.zero;
	
	public Vector3 CenterLineOrigin { get { return _centerlineOrigin; } }
	public Vector3 CenterLineDirection { get { return _centerlineDirection; } }
	public void CalcCenterLine()
	{
        // The origin sits at the back along forward: with ExtentZ 5 at the world origin facing +z
        // it is (0,0,-5).
        _centerlineOrigin = MyPosition + (MyTransform.forward * -ExtentZ);

        RaycastHit hit;

        // The ray covers the full depth, 2 * ExtentZ, against LOSSimpleMask; a hit shortens the
        // line to the first blocker, otherwise it spans the whole length, reaching (0,0,5) in that
        // example.
        if (Physics.Raycast(_centerlineOrigin, MyTransform.forward, out hit, ExtentZ * 2, CYTagsManager.LOSSimpleMask.value))
        {
            _centerlineDirection = hit.point - _centerlineOrigin;
        }
        else
        {
            _centerlineDirection = MyTransform.forward * ExtentZ * 2;
        }
    }
	protected override void DoDrawGizmos()
	{
		base.DoDrawGizmos();

		Gizmos.color = Color.grey;
		Vector3 pos = transform.position + CenterOffset;
		
		// The area outline is enlarged by the buffer on each axis.
		if (_areaType == AreaEnum.radius)
		{
			Gizmos.DrawWireSphere(pos, _radius + _buffer);
		}
		
		if (_areaType == AreaEnum.extents)
		{
			DrawRectangle(pos, transform.forward * (_extentZ + _buffer), transform.right * (_extentX + _buffer));
		}
		
		if (EffectRadius > 0)
		{
			Gizmos.color = Color.Lerp(Color.grey, Color.magenta, .2f);
			Gizmos.DrawWireSphere(pos, EffectRadius);
		}
		
		// Until CalcCenterLine has run the origin is zero and no line is drawn.
		if (_centerlineOrigin != Vector3.zero)
		{
			Gizmos.color = Color.Lerp(Color.grey, Color.magenta, .2f);
			Gizmos.DrawLine(_centerlineOrigin, _centerlineOrigin + _centerlineDirection);
		}
	}
}
