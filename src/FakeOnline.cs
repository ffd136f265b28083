/*
 * Produces a random percentage that changes at most every half second and turns it into a
 * horizontal pud offset, negative on the left court side.
 */
using UnityEngine;

public class FakeOnline
{
    private float _lastPercentQueryTime;
    private int _percent;

    public int Percent
    {
        get
        {
            if (Time.time - 0.5f > _lastPercentQueryTime)
            {
                _lastPercentQueryTime = Time.time;
                // The int maximum of Range is exclusive, so the result is 22 to 100; 50 gives a
                // 1-unit offset.
                _percent = UnityEngine.Random.Range(22, 101);
            }

            return _percent;
        }
    }

    public float PudHorizontalDisplacement(CourtSide courtSide)
    {
        var pudMaxDisplacementInUnits = 2f;

        var percentRatio = Mathf.Clamp01(Percent / 100f);

        var displacementInUnits = pudMaxDisplacementInUnits * percentRatio;

        return courtSide == CourtSide.Left ? -displacementInUnits : displacementInUnits;
    }
}
