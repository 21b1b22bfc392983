/*
 * Draws a noisy line every frame from the origin to the position of the test2 transform. Both ends
 * are pinned, and each interior vertex is shaken on both axes with Perlin noise. The end point's
 * angle is printed on a TextMeshPro label. The destPoint and duration lists are resized with the
 * vertex count, and randomPoint and randomDestPoint fill destPoint with random points around the
 * straight line.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;

namespace dortatia {
    public class LightningBolt2 : MonoBehaviour {
        private const float MINIMUM_DISTANCE = 0.01f;
        public LineRenderer lineRenderer;
        public int zigs = 100;
        public float speed = 1f;
        public float scale = 1f;
        public float length = 10f;
        
        private float oneOverZigs;
        private Vector2 startPoint, endPoint;

        private float totalTime;
        public Transform test2;
        public TextMeshPro test;
        private List<Vector2> destPoint = new List<Vector2>();
        private List<float> duration = new List<float>();
        private Perlin noise;

        private float waveSpeed = 5f;
        private float waveScale = 0.5f;
        private float waveFreq = 13.8230f;

        void Start() {
            startPoint = Vector2.zero;
            // updateLine replaces endPoint with test2's position on every frame.
            endPoint = new Vector2(0f, length);
            totalTime = 0;
        }

        void Update () {
            updateLine ();
        }

        private void updateLine () {
            endPoint = test2.position;
            
            if(noise == null) {
                noise = new Perlin();
            }
            // When zigs changes, the vertex count, the step and both per-vertex lists are rebuilt,
            // and destPoint is seeded with the straight line.
            if(zigs != lineRenderer.positionCount) {
                lineRenderer.positionCount = zigs;
                oneOverZigs = 1f / zigs;
                this.destPoint = new List<Vector2>(new Vector2[zigs]);
                duration = new List<float>(new float[zigs]);

                for(int i = 0; i < zigs; i++) {
                    this.destPoint[i] = Vector2.Lerp(startPoint, endPoint, oneOverZigs * i);
                    lineRenderer.SetPosition(i, Vector2.Lerp(startPoint, endPoint, oneOverZigs * i));
                }
            }
            Vector2 vertex, noiseOffset;
            if(lineRenderer.positionCount >= 2) {
                lineRenderer.SetPosition(0, startPoint);
                lineRenderer.SetPosition(lineRenderer.positionCount - 1, endPoint);
            }
            totalTime += Time.deltaTime;
            // Interior vertices only: vertex 0 and vertex zigs-1 stay at the pinned ends.
            for(int i = 1; i < zigs - 1; i++) {
                vertex = Vector3.Lerp(startPoint, endPoint, oneOverZigs * i);
                // Each component is centred on zero by subtracting 0.5 and scaled by 3·i/zigs, so
                // offsets grow toward the end point.
                noiseOffset = new Vector2(Mathf.PerlinNoise(totalTime * speed + vertex.y * scale, totalTime * speed * scale) - 0.5f, Mathf.PerlinNoise(totalTime * speed + vertex.x * scale, totalTime * speed * scale) - 0.5f);
                vertex += noiseOffset * i * oneOverZigs * 3f;
                lineRenderer.SetPosition(i, vertex);
            }
            lineRenderer.SetPosition(zigs - 1, endPoint);

            
            // The start stays at the origin, so its direction is zero and this shows the end
            // point's bearing from straight up.
            this.test.SetText(getAngle(startPoint.normalized, endPoint.normalized, Vector2.zero).ToString());

        }

        /// <summary>
        /// Bearing of p2 from p1 in degrees, clockwise from straight up.
        /// </summary>
        private float getAngle (Vector2 p1, Vector2 p2) {
            return 180 / Mathf.PI * Mathf.Atan2(p2.x - p1.x, p2.y - p1.y);
        }

        private float getAngle(Vector2 p1, Vector2 p2, Vector2 p3) {
            // Angle at p3: the difference of the two bearings measured from p3.
            return getAngle(p3, p2) - getAngle(p3, p1);
        }

        /// <summary>
        /// The random radius grows with distance from the nearer end: with 5 points, index 2 gets
        /// radius 2 and indices 0 and 4 get 0.
        /// </summary>
        private void randomPoint (int i) {
            Vector2 randomCenter = Vector2.Lerp(startPoint, endPoint, oneOverZigs * i);
            float distance = Mathf.Min(i, this.destPoint.Count - 1 - i) * 1f;
            
            this.destPoint[i] = Vector2.Lerp(startPoint, endPoint, oneOverZigs * i) + Random.insideUnitCircle * distance;
        }

        /// <summary>
        /// Applies the same rule as randomPoint to every index, but with five times the radius. The
        /// ends get radius 0, so index 0 stays on startPoint. With fewer than two points the list
        /// is left unchanged.
        /// </summary>
        private void randomDestPoint () {
            int count = this.destPoint.Count;
            if(count < 2) {
                return;
            }
            this.destPoint[0] = startPoint;
            for(int i = 0; i < count; i++) {
                int endDis = Mathf.Min(i, count - 1 - i) * 5; 
                this.destPoint[i] = Vector2.Lerp(startPoint, endPoint, oneOverZigs * i) + Random.insideUnitCircle * endDis;
            }
        }
    }
}
