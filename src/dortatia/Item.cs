/*
 * Drives one board piece: it records the piece's kind, matching group and special form, moves it
 * along queued path points, plays a hint animation, and crushes it with pooled effects. Board code
 * queues points with addMovePoint and then calls move(), which builds one DOTween sequence and
 * clears the queue. A special upgrade is stored in nextItem by setSpecial and applied when the
 * sprite is next refreshed, usually from prepareCrush. Delays passed into change, prepareCrush and
 * the crush coroutines are in milliseconds and are converted to seconds before waiting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.PoolBoss;
using DG.Tweening;
using UnityEngine;

namespace dortatia
{
    public class Item : MonoBehaviour
    {
        public enum Type
        {
            NONE = -1,
            BLUE = 0,
            RED = 1,
            PURPLE = 2,
            YELLOW = 3,
            GREEN = 4,
            ORANGE = 5,
            BOMB = 6,
            BEE = 7,
            ICE_CREAM1 = 8,
            ICE_CREAM2 = 9,
            BISCUIT1 = 10,
            BISCUIT2 = 11,
            BISCUIT3 = 12,
            BISCUIT4 = 13,
        }

        public enum Group
        {
            FRUIT = 0,
            FRUIT_LIMITED = 1,
            NO_MATCHED = 2,
        }

        public enum Special
        {
            NORMAL = 0,
            STRIPED_H = 1,
            STRIPED_V = 2,
            WRAPPED = 3,
            CROSSWISE = 4,
            SQUARED = 5,
            COLORED_BOMB = 6,
            BOMB = 7,
        }

        public class MovePath
        {
            public Vector2 position;

            public int step;

            public MovePath(Vector2 position, int step)
            {
                this.position = position;
                this.step = step;
            }
        }

        /// <summary>
        /// Particle tint per fruit, indexed by the numeric Type value; crush only reads it for
        /// BLUE..ORANGE (0–5) and BEE (7).
        /// </summary>
        private static readonly Color[] FRUIT_COLOR =
        {
            new Color(0f, 0.306f, 1f),
            new Color(1f, 0.157f, 0.169f),
            new Color(0.894f, 0.047f, 0.976f),
            new Color(1f, 0.933f, 0f),
            new Color(0.337f, 0.871f, 0.231f),
            new Color(1f, 0.565f, 0f),
            new Color(1f, 1f, 1f),
            new Color(1f, 0.682f, 0f),
        };

        public Type type;

        public Group group;

        public SpriteRenderer spriteRenderer;

        public int r;

        public int c;

        public Transform myTransform;

        public LineRenderer lineRenderer;

        public List<MovePath> paths = new List<MovePath>();

        public const float MOVE_STEP_TIME = 0.15f;

        public const float MOVE_CROSS_TIME = 0.35f;

        /// <summary>
        /// Board piece that owns its animations, sprite choice and pending special upgrade;
        /// instances are spawned and despawned through PoolBoss.
        /// </summary>
        private const int NOT_REMOVE = -1;

        private const int NO_TYPE = -1;

        private const float EPSILON = 0.001f;

        private Special special;

        private Special becomeSpecial;

        private Sequence moveSequence;

        private Sequence hintSequence;

        private LevelLoader.ItemData nextItem;

        private bool becomingSpecial;

        /// <summary>
        /// Cell that a crushed fruit slides into before vanishing; Board.Vector2Board.outSide means
        /// there is no slide.
        /// </summary>
        private Board.Vector2Board specialPos;

        /// <summary>
        /// Local position saved by showHint so hideHint can undo the blendable offsets.
        /// </summary>
        private Vector2 lastPosition;

        /// <summary>
        /// Set once per instance, so the sprite mask is updated on the first initWithData only and
        /// not on later reuse from the pool.
        /// </summary>
        private bool masked;

        private void Awake()
        {
            moveSequence = null;
            myTransform = base.transform;
        }

        private void Start()
        {
        }

        /// <summary>
        /// Derives the group from the type: BLUE..ORANGE are FRUIT, BEE is FRUIT_LIMITED,
        /// everything else is NO_MATCHED. special is only overwritten for BOMB; other types keep
        /// their current special.
        /// </summary>
        private void resetData()
        {
            if (Type.BLUE <= type && type <= Type.ORANGE)
            {
                group = Group.FRUIT;
            }
            else if (type == Type.BEE)
            {
                group = Group.FRUIT_LIMITED;
            }
            else
            {
                group = Group.NO_MATCHED;
            }

            if (type == Type.BOMB)
            {
                special = Special.BOMB;
            }

            becomingSpecial = false;
        }

        /// <summary>
        /// Prepares a pooled instance for reuse by clearing any pending upgrade, tweens, colour and
        /// scale. nextItem is nulled before refreshSprite runs, so the sprite follows itemData and
        /// not a leftover upgrade.
        /// </summary>
        public void initWithData(LevelLoader.ItemData itemData)
        {
            if (!masked)
            {
                masked = true;
                Board.Instance.spriteMask.updateSprites(myTransform);
            }

            type = itemData.type;
            special = itemData.special;
            nextItem = null;
            becomingSpecial = false;
            hintSequence = null;
            moveSequence = null;
            specialPos = Board.Vector2Board.outSide;
            resetData();
            paths.Clear();
            myTransform.DOKill();
            spriteRenderer.color = new Color(1f, 1f, 1f, 1f);
            spriteRenderer.transform.localScale = new Vector2(1f, 1f);
            myTransform.localScale = new Vector2(1f, 1f);
            StartCoroutine(refreshSprite());
        }

        /// <summary>
        /// Repeated calls while a hint exists do nothing. Each loop lasts 1/3 + 4×1/8 + 1/3 ≈ 1.17
        /// s: the piece grows to 1.1 while drifting 12% toward hintPos, wiggles ±3.5% four times,
        /// then returns to scale 1 and lastPosition. It repeats until hideHint.
        /// </summary>
        public void showHint(Vector2 hintPos)
        {
            if (hintSequence != null)
            {
                return;
            }

            lastPosition = myTransform.localPosition;
            Vector2 toHint = hintPos - lastPosition;
            float hintTime = 1f;
            hintSequence = DOTween.Sequence();
            hintSequence.Append(myTransform.DOScale(1.1f, hintTime / 3f));
            hintSequence.Join(myTransform.DOBlendableMoveBy(toHint * 0.12f, hintTime / 3f));
            hintSequence.Append(myTransform.DOBlendableMoveBy(toHint * 0.035f, hintTime / 8f));
            hintSequence.Append(myTransform.DOBlendableMoveBy(toHint * -0.035f, hintTime / 8f));
            hintSequence.Append(myTransform.DOBlendableMoveBy(toHint * 0.035f, hintTime / 8f));
            hintSequence.Append(myTransform.DOBlendableMoveBy(toHint * -0.035f, hintTime / 8f));
            hintSequence.Append(myTransform.DOScale(1f, hintTime / 3f));
            hintSequence.Join(myTransform.DOLocalMove(lastPosition, hintTime / 3f));
            hintSequence.SetLoops(-1);
        }

        /// <summary>
        /// Kill(true) completes the sequence, and then position and scale are restored explicitly.
        /// A paused hint is left in place, so showHint keeps returning early.
        /// </summary>
        public void hideHint()
        {
            if (hintSequence != null && hintSequence.IsPlaying())
            {
                hintSequence.Kill(true);
                myTransform.localPosition = lastPosition;
                myTransform.localScale = Vector3.one;
                hintSequence = null;
            }
        }

        /// <summary>
        /// Clears the slide target and queued moves but keeps any pending special.
        /// </summary>
        public void reset()
        {
            specialPos = Board.Vector2Board.outSide;
            paths.Clear();
        }

        public bool canMatch()
        {
            return group != Group.NO_MATCHED;
        }

        /// <summary>
        /// Only biscuits return true here.
        /// </summary>
        public bool canMatchNeighbour()
        {
            return Type.BISCUIT1 <= type && type <= Type.BISCUIT4;
        }

        public bool isFruit()
        {
            return group == Group.FRUIT;
        }

        public bool canMove()
        {
            return true;
        }

        public void setActive()
        {
        }

        /// <summary>
        /// step is the board step at which this segment should start; move() inserts a wait when it
        /// is ahead of the running count.
        /// </summary>
        public void addMovePoint(Vector2 position, int step = 0)
        {
            paths.Add(new MovePath(position, step));
        }

        /// <summary>
        /// Step of the last queued point, or 0 when nothing is queued.
        /// </summary>
        public int getEstimateDelay()
        {
            return (paths.Count != 0) ? paths[paths.Count - 1].step : 0;
        }

        /// <summary>
        /// Each extra cell is 10% faster, down to a floor of 0.075 s. For example 0.15 → 0.135 →
        /// 0.1215, and the floor is reached after about seven cells.
        /// </summary>
        private float accelerateTime(float stepTime)
        {
            return Mathf.Max(0.075f, stepTime * 0.9f);
        }

        /// <summary>
        /// Sets type and special without resetData, so group keeps its old value. The sprite
        /// updates after delay ms.
        /// </summary>
        public void change(Type type, Special special = Special.NORMAL, int delay = 0)
        {
            this.type = type;
            this.special = special;
            StartCoroutine(refreshSprite(delay));
        }

        public void makeSpecial(Board.Vector2Board pos)
        {
            specialPos = pos;
        }

        public void setPosition(int r, int c)
        {
            this.r = r;
            this.c = c;
        }

        /// <summary>
        /// Returns the seconds spent waiting and moving, which excludes the 0.3 s landing bounce,
        /// and empties the queue. Example: one point three cells away with step 0 gives no wait,
        /// and a segment of 0.15+0.135+0.1215 = 0.4065 s.
        /// </summary>
        public float move()
        {
            if (paths.Count == 0)
            {
                return 0f;
            }

            // Stops tweens on the transform (a running hint included) and jumps any unfinished
            // previous move to its end, so the new path starts from a settled position.
            if (DOTween.IsTweening(myTransform, true))
            {
                DOTween.Kill(myTransform);
            }

            if (moveSequence != null && moveSequence.IsPlaying())
            {
                moveSequence.Complete(true);
            }

            float stepTime = MOVE_STEP_TIME;
            float result = 0f;
            float waitTime = 0f;
            float segmentTime = 0f;
            int stepCount = 1;
            int cellCount = 0;
            Vector2 endPosition = myTransform.localPosition;
            moveSequence = DOTween.Sequence();
            for (int i = 0; i < paths.Count; i++)
            {
                // The piece is ahead of schedule, so it waits (step − count) × 0.15 s and restarts
                // at full step time. For example, step 3 against a count of 1 waits 0.3 s.
                if (stepCount < paths[i].step)
                {
                    waitTime = (paths[i].step - stepCount) * MOVE_STEP_TIME;
                    moveSequence.AppendInterval(waitTime);
                    result += waitTime;
                    stepTime = MOVE_STEP_TIME;
                    stepCount = paths[i].step;
                }

                // A segment spanning several cells is a single tween whose duration is the sum of
                // the accelerating per-cell times; stepCount advances one per extra cell.
                segmentTime = stepTime;
                if (i > 0)
                {
                    cellCount = Board.Instance.getStepCount(paths[i].position, paths[i - 1].position);
                    for (int j = 1; j < cellCount; j++)
                    {
                        stepTime = accelerateTime(stepTime);
                        segmentTime += stepTime;
                        stepCount++;
                    }
                }
                else
                {
                    // The first segment is measured from the current local position rather than
                    // from a previous point.
                    cellCount = Board.Instance.getStepCount(paths[i].position, myTransform.localPosition);
                    for (int k = 1; k < cellCount; k++)
                    {
                        stepTime = accelerateTime(stepTime);
                        segmentTime += stepTime;
                        stepCount++;
                    }
                }

                moveSequence.Append(myTransform.DOLocalMove(paths[i].position, segmentTime));
                result += segmentTime;
                stepTime = accelerateTime(stepTime);
                endPosition = paths[i].position;
                stepCount++;
            }

            moveSequence.AppendCallback(delegate
            {
                Singleton<SoundManager>.Instance.playDropItem();
            });

            // Landing bounce whose height is inversely proportional to the last step time, so
            // longer, faster falls bounce higher. At the 0.075 floor the first hop is about 0.27
            // units.
            moveSequence
                .Append(myTransform.DOLocalMoveY(endPosition.y + 0.02f / stepTime, 0.1f)
                    .SetEase(Ease.OutCubic))
                .Append(myTransform.DOLocalMoveY(endPosition.y, 0.1f)
                    .SetEase(Ease.InCubic))
                .Append(myTransform.DOLocalMoveY(endPosition.y + 0.005f / stepTime, 0.05f)
                    .SetEase(Ease.OutCubic))
                .Append(myTransform.DOLocalMoveY(endPosition.y, 0.05f)
                    .SetEase(Ease.InCubic));

            paths.Clear();
            return result;
        }

        public Type getType()
        {
            return type;
        }

        /// <summary>
        /// Returns delay + 250 ms, negated when the piece survives. That happens when it becomes
        /// special, or when it is a biscuit above BISCUIT1. Example: delay 100 on a plain fruit
        /// returns 350, and on one becoming special it returns -350.
        /// </summary>
        public int prepareCrush(int delay = 0)
        {
            int result = delay + 250;
            TargetManager.Instance.doItemTarget(this, delay);
            // The upgrade is applied by refreshSprite, whose resetData also clears
            // becomingSpecial.
            if (becomingSpecial)
            {
                specialPos = Board.Vector2Board.outSide;
                EffectManager.Instance.showBackgroundFog(myTransform.position);
                Singleton<SoundManager>.Instance.playSpecialCreated();
                StartCoroutine(refreshSprite(delay));
                result *= -1;
            }
            else if (Type.BISCUIT1 <= type && type <= Type.BISCUIT4)
            {
                if (type > Type.BISCUIT1)
                {
                    result = -result;
                }

                StartCoroutine(crushBiscuit(delay));
            }
            else
            {
                StartCoroutine(crush(delay));
            }

            return result;
        }

        /// <summary>
        /// A biscuit loses one level per hit. BISCUIT1 drops below the biscuit range and is
        /// despawned, while higher levels just change sprite.
        /// </summary>
        private IEnumerator crushBiscuit(int delay = 0)
        {
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay * 0.001f);
            }

            type--;
            if (type >= Type.BISCUIT1)
            {
                StartCoroutine(refreshSprite());
            }
            else
            {
                PoolBoss.Despawn(myTransform);
            }

            PoolBoss.Spawn("Biscuit Explosion", myTransform.TransformPoint(Vector2.zero), Quaternion.identity, myTransform.parent);
            Singleton<SoundManager>.Instance.playBiscuit();
            yield return null;
        }

        /// <summary>
        /// A fruit with a slide target set by makeSpecial glides to that cell's world position
        /// while fading over 0.25 s and despawns at the end. Any other piece despawns at once.
        /// </summary>
        private IEnumerator crush(int delay = 0)
        {
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay * 0.001f);
            }

            if ((Type.BLUE <= type && type <= Type.ORANGE) || type == Type.BEE)
            {
                ParticleSystem explosion = PoolBoss.Spawn("Fruit Explosion", myTransform.TransformPoint(Vector2.zero), Quaternion.identity, myTransform.parent).GetComponent<ParticleSystem>();
                ParticleSystem.MainModule main = explosion.main;
                main.startColor = new ParticleSystem.MinMaxGradient(FRUIT_COLOR[(int)type]);
            }

            if (specialPos != Board.Vector2Board.outSide && isFruit())
            {
                Sequence sequence = DOTween.Sequence();
                sequence.Append(myTransform.DOMove(Board.transformBoardWorld(specialPos.r, specialPos.c), 0.25f).SetEase(Ease.Linear));
                sequence.Join(spriteRenderer.DOFade(0f, 0.25f).SetEase(Ease.InCubic));
                sequence.AppendCallback(delegate { PoolBoss.Despawn(myTransform); });
                EffectManager.Instance.showBackgroundFog(myTransform.position);
            }
            else
            {
                PoolBoss.Despawn(myTransform);
            }

            yield return null;
        }

        /// <summary>
        /// Only FRUIT pieces accept an upgrade; it is stored in nextItem and shown at the next
        /// sprite refresh. A BOMB special also switches the type to BOMB.
        /// </summary>
        public void setSpecial(Special special, int delay = -1)
        {
            if (group == Group.FRUIT)
            {
                nextItem = new LevelLoader.ItemData(type, special);
                if (special == Special.BOMB)
                {
                    nextItem.type = Type.BOMB;
                }

                becomingSpecial = true;
            }
        }

        public void cancelSpecial()
        {
            nextItem = null;
            becomingSpecial = false;
        }

        public Special getSpecial()
        {
            return special;
        }

        public bool isSpecial()
        {
            return special != Special.NORMAL;
        }

        public bool isNormal()
        {
            return special == Special.NORMAL;
        }

        /// <summary>
        /// Applies a pending nextItem first, then picks the sprite. Special forms index
        /// itemSpriteSpecial by type. A BOMB special has no branch of its own, so it falls through
        /// to itemSpriteNormal at the BOMB index. The normal sprite is only assigned when it
        /// differs.
        /// </summary>
        private IEnumerator refreshSprite(int delay = 0)
        {
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay * 0.001f);
            }

            if (nextItem != null)
            {
                type = nextItem.type;
                special = nextItem.special;
                nextItem = null;
                resetData();
            }

            if (special == Special.BOMB)
            {
                type = Type.BOMB;
            }

            if (special == Special.STRIPED_H)
            {
                spriteRenderer.sprite = Configuration.Instance.itemSpriteSpecial[(int)type].stripedH;
            }
            else if (special == Special.STRIPED_V)
            {
                spriteRenderer.sprite = Configuration.Instance.itemSpriteSpecial[(int)type].stripedV;
            }
            else if (special == Special.WRAPPED)
            {
                spriteRenderer.sprite = Configuration.Instance.itemSpriteSpecial[(int)type].wrapped;
            }
            else if (special == Special.CROSSWISE)
            {
                spriteRenderer.sprite = Configuration.Instance.itemSpriteSpecial[(int)type].crossed;
            }
            else if (special == Special.SQUARED)
            {
                spriteRenderer.sprite = Configuration.Instance.itemSpriteSpecial[(int)type].squared;
            }
            else if (special == Special.COLORED_BOMB)
            {
                spriteRenderer.sprite = Configuration.Instance.itemSpriteSpecial[(int)type].coloredBomb;
            }
            else if (spriteRenderer.sprite != Configuration.Instance.itemSpriteNormal[(int)type])
            {
                spriteRenderer.sprite = Configuration.Instance.itemSpriteNormal[(int)type];
            }

            yield return null;
        }

        /// <summary>
        /// Performs the same upgrade and sprite selection as refreshSprite, but immediately and
        /// without a coroutine.
        /// </summary>
        private void loadSprite1()
        {
            if (nextItem != null)
            {
                type = nextItem.type;
                special = nextItem.special;
                nextItem = null;
                resetData();
            }

            if (special == Special.BOMB)
            {
                type = Type.BOMB;
            }

            if (special == Special.STRIPED_H)
            {
                spriteRenderer.sprite = Configuration.Instance.itemSpriteSpecial[(int)type].stripedH;
            }
            else if (special == Special.STRIPED_V)
            {
                spriteRenderer.sprite = Configuration.Instance.itemSpriteSpecial[(int)type].stripedV;
            }
            else if (special == Special.WRAPPED)
            {
                spriteRenderer.sprite = Configuration.Instance.itemSpriteSpecial[(int)type].wrapped;
            }
            else if (special == Special.CROSSWISE)
            {
                spriteRenderer.sprite = Configuration.Instance.itemSpriteSpecial[(int)type].crossed;
            }
            else if (special == Special.SQUARED)
            {
                spriteRenderer.sprite = Configuration.Instance.itemSpriteSpecial[(int)type].squared;
            }
            else if (special == Special.COLORED_BOMB)
            {
                spriteRenderer.sprite = Configuration.Instance.itemSpriteSpecial[(int)type].coloredBomb;
            }
            else if (spriteRenderer.sprite != Configuration.Instance.itemSpriteNormal[(int)type])
            {
                spriteRenderer.sprite = Configuration.Instance.itemSpriteNormal[(int)type];
            }
        }
    }
}
