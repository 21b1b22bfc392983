/*
 * Animates a pooled lightning bolt between two points with a LineRenderer. initWithPoints rotates
 * the object so its local up axis points at the target. A DOTween sequence then grows endPoint
 * from the local origin to the target distance while fading in the line and the endLine sprite,
 * holds, fades both out and despawns the object through PoolBoss. While running, Update spreads
 * zigs vertices along the local up axis, jitters them sideways with Perlin noise and keeps endLine
 * on the last vertex.
 */
using UnityEngine;
using DG.Tweening;
using DarkTonic.PoolBoss;

namespace dortatia {
    public class LightningBolt : MonoBehaviour {
        private const float MINIMUM_DISTANCE = 0.01f;
        public int zigs = 100;
        public float speed = 1f;
        public float scale = 1f;
        public float heightScale = 1.0f;

        private float oneOverZigs;
        private float totalTime;
        private Vector2 startPoint, endPoint, destPoint;

        private LineRenderer lineRenderer;
        public Transform endLine;
        private Transform myTransform;

        private bool running = false;
        void Start () {
        
        }

        void Awake () {
            lineRenderer = GetComponent<LineRenderer>();
            lineRenderer.sortingLayerName = "TransparentFX";
            myTransform = transform;
            totalTime = 0;
            oneOverZigs = 1f / zigs;
            startPoint = Vector2.zero;
            destPoint = startPoint;
            endPoint = startPoint;
        }

        /// <summary>
        /// Grow time in seconds rises slowly with distance: 4 units gives 0.35 + 2 × 0.01 = 0.37.
        /// </summary>
        public static float getEstimateTime (Vector2 p1, Vector2 p2) {
            return 0.35f + Mathf.Sqrt(Vector2.Distance(p1, p2)) * 0.01f;
        }

        /// <summary>
        /// duration is the hold time in milliseconds between fade-in and fade-out, so 350 gives
        /// 0.35 seconds.
        /// </summary>
        public void initWithPoints (Vector2 p1, Vector2 p2, int duration = 350) {
            totalTime = 0;
            myTransform.position = p1;
            myTransform.eulerAngles = new Vector3(0, 0, -getAngle(p1, p2));

            float dist = Vector2.Distance(p1, p2);
            endPoint = startPoint;
            destPoint = Vector2.up * dist;

            running = true;

            SpriteRenderer sr = endLine.GetComponent<SpriteRenderer>();

            lineRenderer.startColor = new Color(1, 1, 1, 0);
            lineRenderer.endColor = new Color(1, 1, 1, 0);
            sr.color = new Color(1, 1, 1, 0);
            
            Sequence sq = DOTween.Sequence();
            sq.SetAutoKill();
            sq.Append(DOTween.To(() => endPoint,
                             (value) => endPoint = value,
                             destPoint, getEstimateTime(p1, p2)));
            sq.Join(sr.DOFade(1, 0.1f));
            sq.Join(lineRenderer.DOColor(new Color2(new Color(1f, 1f, 1f, 0f), new Color(1f, 1f, 1f, 0f)), new Color2(new Color(1f, 1f, 1f, 0.5f), new Color(1f, 1f, 1f, 0.5f)), 0.1f));
            sq.AppendInterval(duration * 0.001f);
            sq.Append(lineRenderer.DOColor(new Color2(new Color(1f, 1f, 1f, 0.5f), new Color(1f, 1f, 1f, 0.5f)), new Color2(new Color(1f, 1f, 1f, 0f), new Color(1f, 1f, 1f, 0f)), 0.2f));
            sq.Join(sr.DOFade(0, 0.2f));
            sq.AppendCallback(() => {
                running = false;
                PoolBoss.Despawn(myTransform);
            });
        }

        /// <summary>
        /// Bearing of p2 from p1 in degrees, clockwise from straight up. initWithPoints negates it
        /// because a positive z rotation turns counterclockwise: p2 directly right of p1 gives 90
        /// and a z angle of -90.
        /// </summary>
        private float getAngle (Vector2 p1, Vector2 p2) {
            return 180 / Mathf.PI * Mathf.Atan2(p2.x - p1.x, p2.y - p1.y);
        }

        void Update() {
            if(!running) {
                return;
            }
            totalTime += Time.deltaTime;
            // Resizes the line and recomputes the step whenever zigs no longer matches the vertex
            // count.
            if(zigs != lineRenderer.positionCount) {
                lineRenderer.positionCount = zigs;
                oneOverZigs = 1f / zigs;
                for(int i =0; i < zigs; i++) {
                    lineRenderer.SetPosition(i, myTransform.TransformPoint(Vector2.Lerp(startPoint, endPoint, oneOverZigs * i)));
                }
            }
            
            Vector2 vertex;
            for(int i = 0; i < zigs; i++) {
                vertex = Vector2.Lerp(startPoint, endPoint, oneOverZigs * i);
                // The sideways offset replaces x and is scaled by i/zigs, so vertex 0 stays on the
                // axis and the jitter grows toward the tip.
                vertex.x = (Mathf.PerlinNoise(totalTime * speed + vertex.y * scale, totalTime * speed * scale) - 0.5f) * i * oneOverZigs * heightScale;
                lineRenderer.SetPosition(i, myTransform.TransformPoint(vertex));
            }

            // The lerp stops one step short of endPoint, so once the tween has arrived the last
            // vertex is pinned to the destination.
            if(Vector2.Distance(endPoint, destPoint) <= MINIMUM_DISTANCE) {
                lineRenderer.SetPosition(zigs - 1, myTransform.TransformPoint(destPoint));
            }
            endLine.position = lineRenderer.GetPosition(zigs - 1);
        }
    }
}
