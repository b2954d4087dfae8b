/*
 * Extension helpers give Rect edge coordinates and per-component Vector2 math, which
 * IntersectionWithRayFromCenter combines to find where a ray from a rect's center crosses its
 * border.
 */
using UnityEngine;

public static class RectExtension
{
	public static float Left(this Rect rect)
	{
		return rect.x;
	}
	public static float Right(this Rect rect)
	{
		return rect.x + rect.width;
	}
	public static float Top(this Rect rect)
	{
		return rect.y;
	}
	public static float Bottom(this Rect rect)
	{
		return rect.y + rect.height;
	}

	public static Vector2 Abs(this Vector2 vector)
	{
		for (int i = 0; i < 2; i++)
		{
			vector[i] = Mathf.Abs(vector[i]);
		}
		return vector;
	}

	public static Vector2 DividedBy(this Vector2 vector, Vector2 divisor)
	{
		for (int i = 0; i < 2; i++)
		{
			vector[i] /= divisor[i];
		}
		return vector;
	}

	public static Vector2 Max(this Rect rect)
	{
		return new Vector2(rect.xMax,rect.yMax);
	}

	public static Vector2 IntersectionWithRayFromCenter(this Rect rect, Vector2 pointOnRay)
	{
		var ray = pointOnRay - rect.center;
		// Each axis's scale is how far the ray can stretch before reaching that side, and the
		// smaller one wins: for a rect 0..4 by 0..2 and point (6,1), the ray is (4,0) and the
		// scale is (0.5, infinity), giving the right edge at (4,1).
		var scale = (rect.Max() - rect.center).DividedBy(ray.Abs());

		if (scale.x < scale.y)
		{
			return new Vector2((ray.x > 0) ? rect.xMax : rect.xMin, ray.y * scale.x + rect.center.y);
		}
		else
		{
			return new Vector2(ray.x * scale.y + rect.center.x, (ray.y > 0) ? rect.yMax : rect.yMin);
		}
	}
}
