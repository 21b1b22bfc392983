/*
 * Animates a pooled sprite flying from p1 to p2 along a curve, shrinking on the way, and despawns
 * itself when it arrives.
 */
using DarkTonic.PoolBoss;
using DG.Tweening;
using UnityEngine;

namespace dortatia
{
    public class ItemFly : MonoBehaviour
    {
        public SpriteRenderer spriteRenderer;

        public Sprite chocolateSprite;

        private Transform myTransform;

        private void Start()
        {
        }

        private void Awake()
        {
            myTransform = base.transform;
        }

        private void Update()
        {
        }

        /// <summary>
        /// Duration grows with the square root of the distance: 4 units gives 0.5 + 2 × 0.1 = 0.7
        /// s.
        /// </summary>
        public static float getEstimateTime(Vector2 p1, Vector2 p2)
        {
            return 0.5f + Mathf.Sqrt(Vector2.Distance(p1, p2)) * 0.1f;
        }

        /// <summary>
        /// Type NONE selects the chocolate sprite instead of an item sprite.
        /// </summary>
        public void initWithType(Vector2 p1, Vector2 p2, Item.Type type)
        {
            if (type == Item.Type.NONE)
            {
                spriteRenderer.sprite = chocolateSprite;
            }
            else
            {
                spriteRenderer.sprite = Configuration.Instance.itemSpriteNormal[(int)type];
            }

            myTransform.localScale = Board.Instance.transform.localScale;
            myTransform.position = p1;
            float angle = getAngle(p1, p2);
            // Rotating by −angle points the local +Y axis at p2, so the control point below is
            // placed relative to the flight direction.
            myTransform.eulerAngles = new Vector3(0f, 0f, -angle);
            float controlDistance = Vector2.Distance(p1, p2) * 0.6f;
            Vector2 controlPoint;
            if (angle != 0f)
            {
                // The control point sits 0.6 × distance ahead, tilted 30° to the side opposite the
                // sign of the angle. A straight-up flight tilts to the right instead.
                controlPoint = myTransform.TransformPoint(new Vector2(-controlDistance * Mathf.Sin(30f * Mathf.Deg2Rad) * angle / Mathf.Abs(angle), controlDistance * Mathf.Cos(30f * Mathf.Deg2Rad)));
            }
            else
            {
                controlPoint = myTransform.TransformPoint(new Vector2(controlDistance * Mathf.Sin(30f * Mathf.Deg2Rad), controlDistance * Mathf.Cos(30f * Mathf.Deg2Rad)));
            }

            // Before curving toward the target, the path first dips 1.5 units below the start.
            Vector2 dipPoint = p1 + new Vector2(0f, -1.5f);
            Vector3[] path = new Vector3[4]
            {
                p1,
                dipPoint,
                controlPoint,
                p2
            };
            Sequence sequence = DOTween.Sequence();
            sequence.SetAutoKill(true);
            // Append returns the sequence, so this InOutCubic ease applies to the whole sequence.
            sequence.Append(myTransform.DOPath(path, getEstimateTime(p1, p2), PathType.CatmullRom)).SetEase(Ease.InOutCubic);
            sequence.Join(myTransform.DOScale(0.5f, getEstimateTime(p1, p2)).SetEase(Ease.InExpo));
            sequence.AppendCallback(() => PoolBoss.Despawn(myTransform));
        }

        /// <summary>
        /// Angle of p2 from p1 in degrees, measured from +Y toward +X.
        /// </summary>
        private float getAngle(Vector2 p1, Vector2 p2)
        {
            return Mathf.Rad2Deg * Mathf.Atan2(p2.x - p1.x, p2.y - p1.y);
        }
    }
}
