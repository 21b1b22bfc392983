/*
 * Plays the board's visual effects, each through a pooled object taken from PoolBoss by prefab
 * name. Every effect method except showBackgroundFog is a coroutine, so callers must run it with
 * StartCoroutine, as FruitTarget does. Each coroutine waits an optional delay in milliseconds,
 * spawns its object or objects, and then either plays the spawned Animator or hands the endpoints
 * to the spawned component's own init method. Board effects are parented to
 * Board.Instance.transform, while the fly effects are spawned without a parent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.PoolBoss;

namespace dortatia
{
    public class EffectManager : MonoBehaviour
    {
        /// <summary>
        /// Global access point set in Awake; other classes reach the effects through
        /// EffectManager.Instance.
        /// </summary>
        public static EffectManager Instance = null;

        void Awake()
        {
            // The first EffectManager to wake claims Instance, and any later copy destroys its
            // whole GameObject, so only one stays live.
            if (Instance == null) {
                Instance = this;
            } else if (Instance != null) {
                Destroy(gameObject);
            }
        }

        // Use this for initialization
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// The delay is in integer milliseconds and is converted to seconds, so 250 waits 0.25 s. A
        /// delay of zero or less spawns in the same frame the coroutine starts.
        /// </summary>
        public IEnumerator showStripedVert(int delay, Vector2 position)
        {
            if (delay > 0) {
                yield return new WaitForSeconds(delay * 0.001f);
            }

            Transform stripedLine = PoolBoss.Spawn("Striped Line Effect", position, Quaternion.identity, Board.Instance.transform);
            // A 90 degree turn about z stands the same line prefab upright, giving a vertical
            // streak.
            stripedLine.eulerAngles = new Vector3(0f, 0f, 90f);
            stripedLine.GetComponent < Animator>().Play("Striped Line Effect");
            yield return null;
        }

        public IEnumerator showStripedHorz(int delay, Vector2 position)
        {
            if (delay > 0) {
                yield return new WaitForSeconds(delay * 0.001f);
            }

            Transform stripedLine = PoolBoss.Spawn("Striped Line Effect", position, Quaternion.identity, Board.Instance.transform);
            // Zero rotation keeps the same prefab lying flat for a horizontal streak.
            stripedLine.eulerAngles = Vector3.zero;
            stripedLine.GetComponent<Animator>().Play("Striped Line Effect");
            yield return null;
        }

        public IEnumerator showWrappedExplosion(int delay, Vector2 position)
        {
            if (delay > 0) {
                yield return new WaitForSeconds(delay * 0.001f);
            }

            PoolBoss.Spawn("Wrapped Explosion", position, Quaternion.identity, Board.Instance.transform);
            yield return null;
        }

        public IEnumerator showCrossWiseExplosion(int delay, Vector2 position)
        {
            if (delay > 0) {
                yield return new WaitForSeconds(delay * 0.001f);
            }

            // Two copies of the line at +45 and -45 degrees through the same point form an X.
            Transform stripedLine1 = PoolBoss.Spawn("Striped Line Effect", position, Quaternion.identity, Board.Instance.transform);
            stripedLine1.eulerAngles = new Vector3(0f, 0f, 45f);
            stripedLine1.GetComponent<Animator>().Play("Striped Line Effect");
            Transform stripedLine2 = PoolBoss.Spawn("Striped Line Effect", position, Quaternion.identity, Board.Instance.transform);
            stripedLine2.eulerAngles = new Vector3(0f, 0f, -45f);
            stripedLine2.GetComponent<Animator>().Play("Striped Line Effect");
            yield return null;
        }

        public IEnumerator showCrossWiseBigExplosion(int delay, Vector2 position)
        {
            if (delay > 0) {
                yield return new WaitForSeconds(delay * 0.001f);
            }

            // The board point (0,0) from Board.transformBoardPoint is used as an offset. Each
            // diagonal direction gets three parallel lines: the +45 degree lines sit at position
            // and at position shifted by (-offset.x, offset.y) and (offset.x, -offset.y). The -45
            // degree lines sit at position and at position minus and plus offset.
            Vector2 offset = Board.transformBoardPoint(0, 0);

            Transform stripedLine = PoolBoss.Spawn("Striped Line Effect", position, Quaternion.identity, Board.Instance.transform);
            stripedLine.eulerAngles = new Vector3(0f, 0f, 45f);
            stripedLine.GetComponent<Animator>().Play("Striped Line Effect");
            Transform stripedLine2 = PoolBoss.Spawn("Striped Line Effect", position + new Vector2(- offset.x, offset.y), Quaternion.identity, Board.Instance.transform);
            stripedLine2.eulerAngles = new Vector3(0f, 0f, 45f);
            stripedLine2.GetComponent<Animator>().Play("Striped Line Effect");
            Transform stripedLine3 = PoolBoss.Spawn("Striped Line Effect", position + new Vector2(offset.x, - offset.y), Quaternion.identity, Board.Instance.transform);
            stripedLine3.eulerAngles = new Vector3(0f, 0f, 45f);
            stripedLine3.GetComponent<Animator>().Play("Striped Line Effect");

            Transform stripedLine4 = PoolBoss.Spawn("Striped Line Effect", position, Quaternion.identity, Board.Instance.transform);
            stripedLine4.eulerAngles = new Vector3(0f, 0f, -45f);
            stripedLine4.GetComponent<Animator>().Play("Striped Line Effect");
            Transform stripedLine5 = PoolBoss.Spawn("Striped Line Effect", position - offset, Quaternion.identity, Board.Instance.transform);
            stripedLine5.eulerAngles = new Vector3(0f, 0f, -45f);
            stripedLine5.GetComponent<Animator>().Play("Striped Line Effect");
            Transform stripedLine6 = PoolBoss.Spawn("Striped Line Effect", position + offset, Quaternion.identity, Board.Instance.transform);
            stripedLine6.eulerAngles = new Vector3(0f, 0f, -45f);
            stripedLine6.GetComponent<Animator>().Play("Striped Line Effect");
            yield return null;
        }

        public IEnumerator showRocket(int delay, Vector2 from, Vector2 to, Item.Type type)
        {
            if (delay > 0) {
                yield return new WaitForSeconds(delay * 0.001f);
            }

            // The rocket spawns at the origin, and initWithType is given the real start and end
            // points and the item type.
            Rocket rocket = PoolBoss.Spawn("Rocket", Vector2.zero, Quaternion.identity, Board.Instance.transform).GetComponent<Rocket>();
            rocket.initWithType(from, to, type);
            yield return null;
        }

        public IEnumerator showLightningBolt(int delay, Vector2 from, Vector2 to)
        {
            if (delay > 0) {
                yield return new WaitForSeconds(delay * 0.001f);
            }

            // The bolt spawns at the origin and is positioned between from and to by
            // initWithPoints, which also receives 350 as its third argument.
            LightningBolt lightingBolt = PoolBoss.Spawn("LightingBolt", Vector2.zero, Quaternion.identity, Board.Instance.transform).GetComponent<LightningBolt>();
            lightingBolt.initWithPoints(from, to, 350);
            yield return null;
        }

        public IEnumerator showSpecialColor(int delay, Vector2 from, Vector2 to, Item.Type type)
        {
            if (delay > 0) {
                yield return new WaitForSeconds(delay * 0.001f);
            }

            SpecialColor specialColor = PoolBoss.Spawn("Special Color", Vector2.zero, Quaternion.identity, Board.Instance.transform).GetComponent<SpecialColor>();
            specialColor.initWithType(from, to, type);
            yield return null;
        }

        /// <summary>
        /// Spawns the fog right away, with no delay and no coroutine, so it is called directly.
        /// </summary>
        public void showBackgroundFog(Vector2 position)
        {
            PoolBoss.Spawn("Background Fog", position, Quaternion.identity, Board.Instance.transform);
        }

        // Hiệu ứng trái cây bay vào ly
        public IEnumerator showFruitFly(int delay, Vector2 p1, Vector2 p2, Item.Type type)
        {
            if (delay > 0) {
                yield return new WaitForSeconds(delay * 0.001f);
            }

            // SpawnInPool gives no parent, unlike the board effects. FruitFly.initWithType then
            // places the object at p1 and, when its path ends, despawns it on its own.
            FruitFly fruitFly = PoolBoss.SpawnInPool("Fruit Fly", Vector2.zero, Quaternion.identity).GetComponent<FruitFly>();
            fruitFly.initWithType(p1, p2, type);

            yield return null;
        }

        public IEnumerator showItemFly(int delay, Vector2 p1, Vector2 p2, Item.Type type)
        {
            if (delay > 0) {
                yield return new WaitForSeconds(delay * 0.001f);
            }

            // Same pattern as showFruitFly, using the "Item Fly" prefab and the ItemFly component.
            ItemFly itemFly = PoolBoss.SpawnInPool("Item Fly", Vector2.zero, Quaternion.identity).GetComponent<ItemFly>();
            itemFly.initWithType(p1, p2, type);

            yield return null;
        }
    }
}
