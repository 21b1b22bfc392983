/*
 * Moves a pooled, particle-trailing fruit from one point to another along a curved path.
 * initWithType places the object at the start, tints the particles by item type, builds an
 * S-shaped path and tweens along it with DOTween, then despawns the object back to PoolBoss. While
 * the tween runs, Update turns the object to face the way it is moving. getEstimateTime is static,
 * so callers such as FruitTarget can work out the flight time before or without a spawned
 * instance.
 */
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.PoolBoss;
using DG.Tweening;

namespace dortatia
{
    public class FruitFly : MonoBehaviour
    {
        public ParticleSystem particleSystem;
        private bool running;
        private Transform myTransform = null;
        private Vector3 lastPosition;

        // Use this for initialization
        void Start()
        {

        }

        void Awake()
        {
            myTransform = transform;
        }

        // Update is called once per frame
        void Update()
        {
            // The running flag is false before initWithType and after despawn, so a pooled object
            // does not turn while it is idle.
            if (!running) {
                return;
            }

            if (myTransform.position != lastPosition) {
                Vector3 dif = myTransform.position - lastPosition;
                // Atan2 of the frame's movement gives the heading from +x. Subtracting 90 degrees
                // makes the object's local +y point along that heading. A frame with no movement
                // keeps the last rotation.
                float angle = Mathf.Atan2(dif.y, dif.x) * Mathf.Rad2Deg;
                myTransform.eulerAngles = new Vector3(0f, 0f, angle - 90f);
            }
            lastPosition = myTransform.position;
        }

        public static float getEstimateTime(Vector2 p1, Vector2 p2)
        {
            // Time grows with the square root of the distance, so long flights are not much
            // slower. For a distance of 4: 0.35 + 2 * 0.15 = 0.65 s.
            return 0.35f + Mathf.Sqrt(Vector2.Distance(p1, p2)) * 0.15f;
        }

        public float initWithType(Vector2 p1, Vector2 p2, Item.Type type)
        {
            running = true;
            lastPosition = p1;
            myTransform.position = p1;
            // getAngle measures the direction from +y toward +x, and the rotation is set to its
            // negative. This turns local +y toward p2, so the TransformPoint calls below lay the
            // path out along the p1 to p2 line.
            float angle = getAngle(p1, p2);
            myTransform.eulerAngles = new Vector3(0f, 0f, -angle);

            particleSystem.Stop();
            var main = particleSystem.main;

            // NONE uses index 6 (white) and BEE uses index 7. For BLUE through ORANGE the enum's
            // integer value is the index itself, so it must fall within the array's eight entries.
            // Any other type keeps whatever color the pooled system had before.
            if (type == Item.Type.NONE) {
                main.startColor = new ParticleSystem.MinMaxGradient(FRUIT_COLOR[6]);
            } else if (type == Item.Type.BEE) {
                main.startColor = new ParticleSystem.MinMaxGradient(FRUIT_COLOR[7]);
            } else if (Item.Type.BLUE <= type && type <= Item.Type.ORANGE) {
                main.startColor = new ParticleSystem.MinMaxGradient(FRUIT_COLOR[(int)type]);
            }

            particleSystem.Play();

            List<Vector3> path = new List<Vector3>();
            path.Add(p1);
            int parts = 3;
            // With 3 parts there are two inner points. For a distance of 6, partLength is 2, so
            // the points sit 2 and 4 units along the line, about 0.35 and 0.69 units to opposite
            // sides.
            float partLength = Vector2.Distance(p1, p2) / (parts);
            int side = Random.Range(0, 2);
            for (int i = 1; i < parts; ++i) {
                // The offset is partLength*i*sin(10 degrees); the random bit picks the side, and since i
                // alternates, the two bends fall on opposite sides, giving an S curve.
                path.Add(myTransform.TransformPoint(new Vector2(((i + side) % 2 - 0.5f) * 2f * partLength * i * Mathf.Sin(0.17453292f), partLength * i)));
            }
            path.Add(p2);

            float startNext = 1f;
            Sequence sequence = DOTween.Sequence();
            sequence.SetAutoKill(true);
            // Catmull-Rom passes through all four points, and the duration matches getEstimateTime
            // so callers can predict when the flight lands.
            sequence.Append(myTransform.DOPath(path.ToArray(), getEstimateTime(p1, p2), PathType.CatmullRom, PathMode.Full3D).SetEase(Ease.OutSine));
            sequence.AppendCallback(() => {
                running = false;
                PoolBoss.Despawn(myTransform);
            });
            return startNext;
        }

        private float getAngle(Vector2 p1, Vector2 p2)
        {
            return Mathf.Rad2Deg * Mathf.Atan2(p2.x - p1.x, p2.y - p1.y);
        }

        private static readonly Color[] FRUIT_COLOR = { new Color(0, 0.306f, 1f),
                                                        new Color(1f, 0.157f, 0.169f),
                                                        new Color(0.894f, 0.047f, 0.976f),
                                                        new Color(1f, 0.933f, 0f),
                                                        new Color(0.337f, 0.871f, 0.231f),
                                                        new Color(1f, 0.565f, 0f),
                                                        new Color(1, 1, 1),
                                                        new Color(1f, 0.682f, 0f)
            };
    }
}
