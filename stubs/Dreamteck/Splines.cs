// Stands in for Dreamteck Splines (Dreamteck.Splines): a SplineComputer holds points set in world space
// with SetPoints, as the scene would (kept relative to its transform when its space is Local, so the
// spline moves with it), and is evaluated as straight segments by length; a
// SplineFollower moves its transform along its computer at followSpeed (units per second) in its
// direction each frame, stopping at either end.
using UnityEngine;

namespace Dreamteck.Splines
{
    public class Spline
    {
        public enum Direction
        {
            Forward = 1,
            Backward = -1
        }
    }

    /// <summary>
    /// Only the position is kept here; Dreamteck's SplinePoint also carries tangents, a normal, a
    /// size and a color.
    /// </summary>
    public struct SplinePoint
    {
        public Vector3 position;

        public SplinePoint(Vector3 position)
        {
            this.position = position;
        }
    }

    public class SplineSample
    {
        public Vector3 position;
        public Vector3 forward;
        public double percent;
    }

    public class SplineComputer : MonoBehaviour
    {
        public enum Space { World, Local }

        public Space space = Space.World;

        SplinePoint[] points = new SplinePoint[0];

        public void SetPoints(SplinePoint[] points)
        {
            this.points = (SplinePoint[])points.Clone();
            if (space == Space.Local)
                for (int i = 0; i < this.points.Length; i++)
                    this.points[i].position = transform.InverseTransformPoint(this.points[i].position);
        }

        public Vector3 GetPointPosition(int index)
        {
            return space == Space.Local ? transform.TransformPoint(points[index].position) : points[index].position;
        }

        public float CalculateLength()
        {
            float length = 0f;
            for (int i = 1; i < points.Length; i++)
                length += Vector3.Distance(GetPointPosition(i - 1), GetPointPosition(i));
            return length;
        }

        /// <summary>
        /// Here the points are joined by straight segments and percent is measured along their
        /// summed length, whereas Dreamteck interpolates a curve through the points according to
        /// the computer's spline type.
        /// </summary>
        public SplineSample Evaluate(double percent)
        {
            var sample = new SplineSample { percent = percent < 0 ? 0 : percent > 1 ? 1 : percent, forward = Vector3.forward };
            if (points.Length == 0)
                return sample;
            sample.position = GetPointPosition(0);
            float target = (float)sample.percent * CalculateLength();
            for (int i = 1; i < points.Length; i++)
            {
                Vector3 a = GetPointPosition(i - 1), b = GetPointPosition(i);
                float segment = Vector3.Distance(a, b);
                if (segment <= 0f)
                    continue;
                sample.forward = (b - a) / segment;
                if (target <= segment || i == points.Length - 1)
                {
                    sample.position = Vector3.Lerp(a, b, target / segment);
                    break;
                }
                target -= segment;
            }
            return sample;
        }
    }

    public class SplineFollower : MonoBehaviour
    {
        public SplineComputer computer;
        public Spline.Direction direction = Spline.Direction.Forward;
        public float followSpeed = 1f;
        public SplineSample result = new SplineSample();

        public void Restart(double startPosition = 0.0)
        {
            result = new SplineSample { percent = startPosition };
            apply();
        }

        void Update()
        {
            if (computer == null)
                return;
            float length = computer.CalculateLength();
            if (length > 0f)
            {
                double percent = result.percent + (int)direction * followSpeed * Time.deltaTime / length;
                result.percent = percent < 0 ? 0 : percent > 1 ? 1 : percent;
            }
            apply();
        }

        void apply()
        {
            if (computer == null)
                return;
            result = computer.Evaluate(result.percent);
            transform.position = result.position;
            Vector3 facing = result.forward * (int)direction;
            if (facing != Vector3.zero)
                transform.rotation = Quaternion.LookRotation(facing);
        }
    }
}
