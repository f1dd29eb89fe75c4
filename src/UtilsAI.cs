using System;
using UnityEngine;

// Aiming geometry of the AI player.
public static class UtilsAI
{
    /// <summary>
    /// Direction (normalized) in which a shot from pShooterPos, pSpeedRatio times as fast as the target,
    /// meets the target that moves from pTargetPos along pTargetDir (normalized); -Vector2.one when it can't.
    /// </summary>
    public static Vector2 IntersectVectorMovingTarget_2(Vector2 pTargetPos, Vector2 pTargetDir, Vector2 pShooterPos, float pSpeedRatio)
    {
        // |D + dir * t| = ratio * t, with D from the shooter to the target and the target moving 1 per unit of time
        Vector2 d = pTargetPos - pShooterPos;
        float a = 1f - pSpeedRatio * pSpeedRatio;
        float b = 2f * (d.x * pTargetDir.x + d.y * pTargetDir.y);
        float c = d.x * d.x + d.y * d.y;
        float t;

        if (Math.Abs(a) < 1e-6f)
        {
            if (Math.Abs(b) < 1e-6f) return -Vector2.one;
            t = -c / b;
        }
        else
        {
            float delta = b * b - 4f * a * c;
            if (delta < 0f) return -Vector2.one;
            float sq = (float)Math.Sqrt(delta);
            float t1 = (-b - sq) / (2f * a);
            float t2 = (-b + sq) / (2f * a);
            t = Math.Min(t1, t2);
            if (t < 0f) t = Math.Max(t1, t2);
        }

        if (t < 0f) return -Vector2.one;

        Vector2 aim = (d + pTargetDir * t).normalized;
        return aim == Vector2.zero ? -Vector2.one : aim;
    }

    /// <summary>
    /// Crossing point of the lines (pA1,pA2) and (pB1,pB2); with pSegmentOnly the point must lie on both segments.
    /// </summary>
    public static bool LineIntersectionPoint(Vector2 pA1, Vector2 pA2, Vector2 pB1, Vector2 pB2, out Vector2 pIntersection, bool pSegmentOnly)
    {
        pIntersection = Vector2.zero;
        Vector2 r = pA2 - pA1;
        Vector2 s = pB2 - pB1;
        float denom = r.x * s.y - r.y * s.x;

        if (Math.Abs(denom) < 1e-9f) return false;

        Vector2 q = pB1 - pA1;
        float u = (q.x * s.y - q.y * s.x) / denom;
        float v = (q.x * r.y - q.y * r.x) / denom;

        if (pSegmentOnly && (u < 0f || u > 1f || v < 0f || v > 1f)) return false;

        pIntersection = pA1 + r * u;
        return true;
    }
}
