/*
 * Holds one board cell's obstacle state as bit flags plus layer counters, shows it through two
 * sprite renderers and runs timed crushes. initWithOptions loads level data, cancels pending
 * delays and picks sprites; callers then query the can and is methods. Crushing has two steps:
 * prepareCrush keeps the smallest direct and indirect delay in milliseconds, then scheduleCrush
 * starts one crush coroutine. That coroutine clears both delays, peels one layer and refreshes the
 * sprites.
 */
using System.Collections;
using UnityEngine;
using DarkTonic.PoolBoss;

namespace dortatia {
  public class Tile : MonoBehaviour {
    /// <summary>
    /// Single-bit flags joined with bitwise OR; NORMAL means no bit set, and each NO_ member is a
    /// mask that a query passes only when none of its bits are set.
    /// </summary>
    public enum Option {
      NORMAL     = 0,
      NONE       = 1, // NOT DISPLAY
      THROWING   = 2,
      FIXED      = 4,
      RANDOM     = 8,
      BLOCK_FILL = 16,
      PORT       = 256,
      HIDDEN     = 512,
      FROSTING   = 1024,
      ICE        = 2048,
      SPAWN      = 4096,
      LOCK       = 8192,
      
      /// <summary>
      /// For example, a LOCK-only tile can still match but cannot move or fill, and a THROWING tile
      /// can fill but not cross-fill.
      /// </summary>
      NO_MATCH    = NONE | THROWING | FROSTING | SPAWN,
      NO_MOVE     = NONE | THROWING | FROSTING | SPAWN | LOCK,
      NO_FILL     = NONE | BLOCK_FILL | FROSTING | SPAWN | LOCK,
      NO_FILL_CROSS = NONE | THROWING | BLOCK_FILL | FROSTING | SPAWN | LOCK,
      NO_CRUSH    = NONE | THROWING,
      NO_SPAWN    = NONE | THROWING | FROSTING | ICE | SPAWN | LOCK
    };
    public Option options;

    public SpriteRenderer aboveSpriteRenderer;
    public SpriteRenderer belowSpriteRenderer;
    /// <summary>
    /// Counts down from at most BISCUIT_MAX_ID; COW_MAX_ID takes its own branch, and counter minus
    /// one indexes the frosting sprites.
    /// </summary>
    int frostingCounter;
    /// <summary>
    /// Values 1 to 3 count down to 0, 4 to 6 count down to 3 then jump to 0, and 7 clears at once;
    /// counter minus one indexes the ice sprites.
    /// </summary>
    int iceCounter;
    /// <summary>
    /// Sent to the hidden target when ice in the 4 to 6 range is cleared while HIDDEN is set.
    /// </summary>
    int hiddenId;
    int portCounter;
    /// <summary>
    /// Marks that no crush delay is pending.
    /// </summary>
    const int INFINITE_TIME = -1;
    const int CHOCOLATE_MAX_ID = 3;
    const int SUGAR_MAX_ID = 6;
    const int HONEY_MAX_ID = 7;
    const int BISCUIT_MAX_ID = 6;
    const int COW_MAX_ID = 7;
    /// <summary>
    /// Smallest pending delay in milliseconds for a direct and for an indirect hit.
    /// </summary>
    int delayDirect;
    int delayIndirect;

    Transform myTransform;

    void Start () {
    }

    void Awake() {
      myTransform = transform;
    }

    public void initWithOptions(LevelLoader.TileData tileData) {
      this.options = tileData.options;
      this.frostingCounter = tileData.frostingCounter;
      this.iceCounter = tileData.iceCounter;
      this.hiddenId = tileData.hiddenId;
      this.portCounter = tileData.portCounter;
      // Cancels any delays left from an earlier setup.
      delayDirect = delayIndirect = INFINITE_TIME;
      loadSprite();
    }

    public int getPortCounter() {
      return portCounter;
    }

    /// <summary>
    /// The above renderer shows frosting before lock; a SPAWN tile leaves its current sprite
    /// untouched. The null checks guard only the clearing branches.
    /// </summary>
    void loadSprite() {
      if((options & Option.SPAWN) !=0) {

      } else if((options & Option.FROSTING) != 0) {
        aboveSpriteRenderer.sprite =
            Configuration.Instance.frostingSprite[frostingCounter - 1];
      } else if((options & Option.LOCK) != 0) {
        aboveSpriteRenderer.sprite = Configuration.Instance.lockSprite;
      } else if(aboveSpriteRenderer != null) {
        aboveSpriteRenderer.sprite = null;
      }

      if((options & Option.ICE) !=0) {
        belowSpriteRenderer.sprite =
            Configuration.Instance.iceSprite[iceCounter - 1];
      } else if(belowSpriteRenderer != null) {
        belowSpriteRenderer.sprite = null;
      }
    }

    public void setFixedOption() {
      options |= Option.FIXED;
    }

    public bool isNone() {
      return (options & Option.NONE) != 0;
    }
    public bool isThrowing() {
      return (options & Option.THROWING) != 0;
    }
    public bool isRandom() {
      return (options & Option.RANDOM) != 0;
    }
    public bool isFixed() {
      return (options & Option.FIXED) != 0;
    }
    public bool isLock() {
      return (options & Option.LOCK) != 0;
    }
    /// <summary>
    /// Replaces all flags but leaves counters and sprites unchanged.
    /// </summary>
    public void setOptions(Option options) {
      this.options = options;
    }
    /// <summary>
    /// BLOCK_FILL, set and cleared below, is part of both fill masks.
    /// </summary>
    public bool canFill() {
      return (options & Option.NO_FILL) == 0;
    }
    public bool canFillCross() {
      return (options & Option.NO_FILL_CROSS) == 0;
    }
    public void blockFill() {
      options |= Option.BLOCK_FILL;
    }
    public void unblockFill() {
      options &= ~Option.BLOCK_FILL;
    }
    public bool canMove() {
      return (options & Option.NO_MOVE) == 0;
    }
    public bool canMatch() {
      return (options & Option.NO_MATCH) == 0;
    }
    /// <summary>
    /// Only NONE and THROWING stop crushing.
    /// </summary>
    public bool canCrush() {
      return (options & Option.NO_CRUSH) == 0;
    }
    /// <summary>
    /// Keeps the smallest delay per kind; the -1 sentinel is replaced by any delay, so calls with
    /// 300 then 100 then 500 leave 100.
    /// </summary>
    public void prepareCrush(int delayTime, bool direct) {
      if(direct) {
        if(delayTime < delayDirect ||
            delayDirect == INFINITE_TIME) {
          delayDirect = delayTime;
        }
      } else {
        if(delayTime < delayIndirect ||
            delayIndirect == INFINITE_TIME) {
          delayIndirect = delayTime;
        }
      }
    }
    /// <summary>
    /// A direct delay wins over an indirect one; with direct 100 and indirect 50 the crush waits
    /// 100 and the method returns 300, or returns -1 if nothing was prepared.
    /// </summary>
    public int scheduleCrush() {
      int totalTime = INFINITE_TIME;
      if(delayDirect != INFINITE_TIME) {
        StartCoroutine(crush(delayDirect));
        totalTime = delayDirect + 200;
      } else if(delayIndirect != INFINITE_TIME) {
        StartCoroutine(crush(delayIndirect));
        totalTime = delayIndirect + 200;
      }
      return totalTime;
    }
    IEnumerator crush(int delay) {
      // Read before the delays are cleared below, since afterwards it would always be false.
      bool direct = delayDirect == INFINITE_TIME ? false : true;
      // With zero delay the crush runs inside the StartCoroutine call itself.
      if(delay > 0) {
        yield return new WaitForSeconds(delay * 0.001f);
      }
      // Clearing both lets the next prepareCrush start fresh.
      delayDirect = INFINITE_TIME;
      delayIndirect = INFINITE_TIME;
      // Spawn and frosting peel on any hit, lock and ice only on direct hits, and only one layer
      // per crush.
      if((options & Option.SPAWN) != 0) {
        crushSpawn();
      }
      else if((options & Option.FROSTING) != 0) {
        crushFrosting();
      } else if (direct) {
        if ((options & Option.LOCK) != 0) {
          crushLock();
        } else if ((options & Option.ICE) != 0) {
          crushIce();
        }
      }
      loadSprite();
      yield return null;
    }
    void crushSpawn() {
      options &= ~Option.SPAWN;
    }
    /// <summary>
    /// Counter 2 becomes 1 and keeps the flag, while 1 becomes 0 and clears it; COW_MAX_ID leaves
    /// the counter and flag as they are.
    /// </summary>
    void crushFrosting() {
      if(frostingCounter <= BISCUIT_MAX_ID) {
        if(--frostingCounter == 0) {
          options &= ~Option.FROSTING;
        }
        PoolBoss.Spawn("Mochi Explosion",
            myTransform.TransformPoint(Vector2.zero),
            Quaternion.identity, myTransform);
        SoundManager.Instance.playMochi();
      }
      else if(frostingCounter == COW_MAX_ID) {
        ParticleSystem explosion =
            PoolBoss.Spawn("Fruit Explosion",
                myTransform.TransformPoint(Vector2.zero),
                Quaternion.identity,
                myTransform).GetComponent<ParticleSystem>();
        // Writing through this module changes the spawned particle system.
        ParticleSystem.MainModule particleMain = explosion.main;
        particleMain.startColor =
            new ParticleSystem.MinMaxGradient(new Color(1.0f, 1.0f, 1.0f));

        TargetManager.Instance.doMilkTarget(myTransform.position);
        SoundManager.Instance.playMilk();
      }
    }
    void crushLock() {
      options &= ~Option.LOCK;
      PoolBoss.Spawn("Lock Explosion",
          myTransform.TransformPoint(Vector2.zero),
          Quaternion.identity, myTransform);
      SoundManager.Instance.playLockExplosion();
    }
    /// <summary>
    /// Counter 3 becomes 2 and keeps the flag; 4 becomes 3, then 0, clearing ICE and reporting and
    /// clearing HIDDEN once; 7 clears in one hit.
    /// </summary>
    void crushIce() {
      if(iceCounter <= CHOCOLATE_MAX_ID) {
        if(--iceCounter == 0) {
          options &= ~Option.ICE;
        }
        TargetManager.Instance.doChocolateTarget(myTransform.position);
        PoolBoss.Spawn("Chocolate Explosion",
            myTransform.TransformPoint(Vector2.zero),
            Quaternion.identity, myTransform);
        SoundManager.Instance.playChocolate();
      }
      else if(iceCounter <= SUGAR_MAX_ID) {
        PoolBoss.Spawn("Sugar Explosion",
            myTransform.TransformPoint(Vector2.zero),
            Quaternion.identity, myTransform);
        SoundManager.Instance.playSugar();
        if(--iceCounter == CHOCOLATE_MAX_ID) {
          iceCounter = 0;
          options &= ~Option.ICE;
          if((options & Option.HIDDEN) != 0) {
            TargetManager.Instance.doHiddenTarget(hiddenId);
            options &= ~Option.HIDDEN;
          }
        }
      } else if(iceCounter == HONEY_MAX_ID) {
        PoolBoss.Spawn("Honey Explosion",
            myTransform.TransformPoint(Vector2.zero),
            Quaternion.identity, myTransform);
        SoundManager.Instance.playHoney2();
        TargetManager.Instance.doHoneyTarget(myTransform.position);
        options &= ~Option.ICE;
        iceCounter = 0;
      }
    }
    /// <summary>
    /// Waits the given milliseconds, then covers the tile with honey unless a NO_SPAWN bit is set;
    /// ICE is in that mask, so existing ice is never replaced.
    /// </summary>
    public IEnumerator makeHoney(int delay) {
      yield return new WaitForSeconds(delay * 0.001f);
      if((options & Option.NO_SPAWN) == 0) {
        SoundManager.Instance.playHoney();
        options |= Option.ICE;
        iceCounter = HONEY_MAX_ID;
        loadSprite();
      }
      yield return null;
    }

    /// <summary>
    /// These report which layer a crush would hit, without checking whether the hit is direct.
    /// </summary>
    public bool isCrushBiscuit() {
      return (options & Option.FROSTING) != 0 &&
        0 < frostingCounter && frostingCounter <= BISCUIT_MAX_ID;
    }
    public bool isCrushMilk() {
      return (options & Option.FROSTING) != 0 &&
        frostingCounter == COW_MAX_ID;
    }
    public bool isCrushChocolate() {
      return (options & Option.ICE) != 0 &&
        0 < iceCounter && iceCounter <= CHOCOLATE_MAX_ID;
    }
    public bool isCrushHidden() {
      return (options & Option.HIDDEN) != 0;
    }
    public bool isCrushHoney() {
      return (options & Option.ICE) != 0 &&
        iceCounter == HONEY_MAX_ID;
    }
  }
}
