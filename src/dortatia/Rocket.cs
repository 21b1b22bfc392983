/*
 * Animates a pooled special-item sprite flying between two points: it rises 2.32 units straight
 * up, curves to the target along a Catmull-Rom path while growing from zero scale, turns to face
 * its motion each frame, and despawns itself to PoolBoss on arrival. getEstimateTime gives callers
 * the same duration that initWithType will use.
 */
using DarkTonic.PoolBoss;
using DG.Tweening;
using UnityEngine;
using dortatia;

namespace dortatia
{
    public class Rocket : MonoBehaviour
    {
        private bool running = false;
        private Transform myTransform;
        private Vector3 lastPosition;
        public SpriteRenderer spriteRenderer;
        public AnimationCurve scaleEasing;
        public AnimationCurve moveEasing;

        void Start()
        {
        }

        void Awake()
        {
            myTransform = transform;
        }

        /// <summary>
        /// While flying, turns the sprite so its local up axis points along the last frame's
        /// movement; atan2 measures from the x axis, so moving right (0 degrees) becomes a -90
        /// degree rotation.
        /// </summary>
        void Update()
        {
            if (!running)
            {
                return;
            }

            if (myTransform.position != lastPosition)
            {
                Vector3 direction = (myTransform.position - lastPosition);
                float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
                myTransform.eulerAngles = new Vector3(0, 0, angle - 90);
            }

            lastPosition = myTransform.position;
        }

        /// <summary>
        /// Duration in seconds: 0.45 plus a hundredth of the square root of the path length. From
        /// (0, 0) to (0, -4.64) the legs are 2.32 and 6.96, total 9.28, giving about 0.48 s.
        /// </summary>
        public static float getEstimateTime(Vector2 from, Vector2 to)
        {
            return 0.45F + Mathf.Sqrt(Vector2.Distance(from, from + new Vector2(0, 2.32F)) + Vector2.Distance(from + new Vector2(0, 2.32F), to)) * 0.01F;
        }

        /// <summary>
        /// Starts the flight on a spawned instance and returns its time in seconds; the sprite
        /// comes from the special sprite table indexed by type.
        /// </summary>
        public float initWithType(Vector2 from, Vector2 to, Item.Type type)
        {
            running = true;
            float duration = 1;
            Vector3[] path = new Vector3[] { new Vector3(from.x, from.y), new Vector3(from.x, from.y + 2.32F), new Vector3(to.x, to.y) };

            duration = Vector2.Distance(path[0], path[1]) + Vector2.Distance(path[1], path[2]);
            duration = 0.45F + Mathf.Sqrt(duration) * 0.01F;

            spriteRenderer.sprite = Configuration.Instance.itemSpriteSpecial[(int)type].squared;
            myTransform.eulerAngles = Vector3.zero;
            myTransform.localScale = Vector3.zero;
            myTransform.position = new Vector3(from.x, from.y);
            // Seeding lastPosition with the start stops Update from turning toward a stale
            // position on the first frame.
            lastPosition = new Vector3(from.x, from.y);

            Sequence sequence = DOTween.Sequence();
            sequence.SetAutoKill(true);
            sequence.Append(myTransform.DOPath(path, duration, PathType.CatmullRom, PathMode.Full3D, 10).SetEase(moveEasing));
            sequence.Join(myTransform.DOScale(Vector3.one, duration).SetEase(scaleEasing));
            sequence.AppendCallback(() =>
            {
                running = false;
                PoolBoss.Despawn(myTransform);
            });

            return duration;
        }
}
}
