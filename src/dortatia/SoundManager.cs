/*
 * Plays all game audio from one place: one AudioSource plays effects as one-shots and another
 * plays background music. Every effect passes through playSound, which checks the GameManager
 * SoundOn flag at the moment of playing, so a delayed effect is filtered by the setting then in
 * force. Effects that can fire many times in one cascade keep a timestamp of their last accepted
 * play and drop calls that land too soon after it, measured against a fixed time or a fraction of
 * the clip length. refresh reapplies both on/off settings to the sources.
 */
using Rainbow;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace dortatia
{
    public class SoundManager : Singleton<SoundManager>
    {
        [Header("Sound Effect")]
        public AudioClip[] comboSound;
        public AudioClip[] continuousMatch;
        public AudioClip specialCreated;
        public AudioClip striped;
        public AudioClip explosion;
        public AudioClip dropItem;
        public AudioClip itemCrushed;
        public AudioClip colorBombIdle;
        public AudioClip colorBombHit;
        public AudioClip colorBombDie;
        public AudioClip coloringCandyIdle;
        public AudioClip coloringCandyHit;
        public AudioClip coloringCandyDie;
        public AudioClip squareIdle;
        public AudioClip squareHit;
        public AudioClip crosswiseBig;
        public AudioClip wrappedBig;

        public AudioClip mochi;
        public AudioClip chocolate;
        public AudioClip honey;
        public AudioClip honey2;
        public AudioClip milk;
        public AudioClip sugar;
        public AudioClip lockExplosion;
        public AudioClip biscuit;

        public AudioClip hint;
        public AudioClip nomatchIn;
        public AudioClip nomatchOut;
        public AudioClip swipe;
        public AudioClip wrongMove;
        public AudioClip buttonClick;
        public AudioClip popupIn;
        public AudioClip popupOut;
        public AudioClip buyCoin;
        public AudioClip buyBooster;

        public AudioClip bonusTime;
        public AudioClip levelCompleted;
        public AudioClip levelFailed;

        public AudioClip boosterSingle;
        public AudioClip boosterRow;

        [Header("Background Music")]
        public AudioClip menubg;
        public AudioClip mapBg;
        public AudioClip gameplayBg;

        [Header("Audio Source")]
        public AudioSource efxSound;
        public AudioSource musicSound;

        /// <summary>
        /// Scheduled times of the last accepted play of each throttled effect, including any delay
        /// passed in.
        /// </summary>
        private float stripedTime;
        private float explosionTime;
        private float dropTime;
        private float colorBombTime;
        private float coloringCandyTime;
        private float squareTime;

        private float mochiTime;
        private float chocolateTime;
        private float honeyTime;
        private float honey2Time;
        private float milkTime;
        private float sugarTime;
        private float lockExplosionTime;
        private float biscuitTime;


        void Start()
        {
        }

        /// <summary>
        /// PlayOneShot lets several effects overlap on the single effects source.
        /// </summary>
        public void playSound(AudioClip audioClip)
        {
            if (Rainbow.GameManager.Instance.SoundOn)
            {
                efxSound.PlayOneShot(audioClip);
            }
        }

        /// <summary>
        /// delay is in seconds here, waited in scaled game time, and the SoundOn check happens only
        /// after the wait.
        /// </summary>
        public void playSound(AudioClip audioClip, float delay)
        {
            StartCoroutine(playSoundWithDelay(audioClip, delay));
        }

        IEnumerator playSoundWithDelay(AudioClip audioClip, float delay)
        {
            yield return new WaitForSeconds(delay);
            playSound(audioClip);
        }

        /// <summary>
        /// Assigns the clip but starts it only when music is on and the source is idle, so calling
        /// it again with the current clip does not restart it.
        /// </summary>
        public void playMusic(AudioClip audioClip)
        {
            if(musicSound.clip != audioClip)
            {
                musicSound.clip = audioClip;
            }

            if (Rainbow.GameManager.Instance.MusicOn && !musicSound.isPlaying)
            {
                musicSound.Play();
            }
        }

        public void playMenuMusic()
        {
            playMusic(menubg);
        }
        public void playMapMusic()
        {
            playMusic(mapBg);
        }

        public void playGameplayMusic()
        {
            playMusic(gameplayBg);
        }

        /// <summary>
        /// comboCounter beyond the table is capped at the last clip. At capped odd values above 2,
        /// a second clip plays from continuousMatch at comboCounter / 2 - 1, clamped to the table,
        /// e.g. 5 gives 1 and 3 gives 0.
        /// </summary>
        public void playComboSound(int comboCounter)
        {
            if (comboSound.Length == 0)
            {
                return;
            }

            if (comboCounter >= comboSound.Length)
            {
                comboCounter = comboSound.Length - 1;
            }

            playSound(comboSound[comboCounter]);

            if (comboCounter > 2 && comboCounter % 2 == 1)
            {
                int clipIndex = Mathf.Clamp(comboCounter / 2 - 1, 0, this.continuousMatch.Length - 1);
                playSound(this.continuousMatch[clipIndex]);
            }
        }

        /// <summary>
        /// delay is in milliseconds, converted for the seconds-based overload.
        /// </summary>
        public void playSpecialCreated(int delay = 0)
        {
            if (delay > 0)
            {
                playSound(specialCreated, delay * 0.001F);
            }
            else
            {
                playSound(specialCreated);
            }
        }

        /// <summary>
        /// Accepts a new play only if the last one was scheduled earlier than the new time minus a
        /// tenth of the clip length. With a 1 s clip last scheduled at 10.0, a call at 10.05 is
        /// dropped because 10.0 is not below 9.95, while one at 10.2 plays.
        /// </summary>
        public void playStriped(float delay)
        {
            if (this.stripedTime < Time.time + delay - this.striped.length * 0.1)
            {
                this.stripedTime = Time.time + delay;
                playSound(this.striped, delay);
            }
        }

        /// <summary>
        /// Same tenth-of-length window as the striped effect, with delay in seconds.
        /// </summary>
        public void playExplosion(float delay)
        {
            if (this.explosionTime < Time.time + delay - this.explosion.length * 0.1f)
            {
                this.explosionTime = Time.time + delay;
                playSound(this.explosion, delay);
            }
        }

        /// <summary>
        /// Uses a fixed window, and the stored time is pushed 0.1 s later, so after a call at time
        /// 1 the next is accepted only past 1.6. Each accepted call plays the clip twice, 0.12 s
        /// apart.
        /// </summary>
        public void playDropItem(float delay = 0)
        {
            if (dropTime < Time.time + delay - 0.5f)
            {
                this.dropTime = Time.time + delay + 0.1f;
                playSound(this.dropItem, delay);
                playSound(this.dropItem, delay + 0.12f);
            }
        }

        /// <summary>
        /// Plays the idle clip and the hit 0.5 s after it, throttled by half the idle clip length.
        /// </summary>
        public void playColorBombIdle(float delay = 0)
        {
            if (this.colorBombTime < Time.time + delay - this.colorBombIdle.length * 0.5f)
            {
                this.colorBombTime = Time.time + delay;
                playSound(this.colorBombIdle, delay);
                playSound(this.colorBombHit, delay + 0.5F);
            }
        }

        public void playColoringCandyIdle(float delay = 0)
        {
            if (this.coloringCandyTime < Time.time + delay - this.coloringCandyIdle.length * 0.5f)
            {
                this.coloringCandyTime = Time.time + delay;
                playSound(this.coloringCandyIdle, delay);
                playSound(this.coloringCandyHit, delay + 0.5F);
            }
        }

        /// <summary>
        /// Same pattern as the color bomb, but with a 0.3 s gap and a window of 0.3 of the idle
        /// clip length.
        /// </summary>
        public void playSquareIdle(float delay = 0)
        {
            if (this.squareTime < Time.time + delay - this.squareIdle.length * 0.3f)
            {
                this.squareTime = Time.time + delay;
                playSound(this.squareIdle, delay);
                playSound(this.squareHit, delay + 0.3F);
            }
        }

        /// <summary>
        /// The big combination effects play on every call without throttling.
        /// </summary>
        public void playCrosswiseBig()
        {
            playSound(crosswiseBig);
        }

        public void playWrappedBig()
        {
            playSound(wrappedBig);
        }

        /// <summary>
        /// No delay here: a repeat within half the clip length of the last accepted play is
        /// dropped. The milk, lock, chocolate, sugar, honey and biscuit methods below work the same
        /// way.
        /// </summary>
        public void playMochi()
        {
            if (this.mochiTime < Time.time - this.mochi.length * 0.5f)
            {
                this.mochiTime = Time.time;
                playSound(this.mochi);
            }
        }

        public void playMilk()
        {
            if (this.milkTime < Time.time - this.milk.length * 0.5f)
            {
                this.milkTime = Time.time;
                playSound(this.milk);
            }
        }

        public void playLockExplosion()
        {
            if (this.lockExplosionTime < Time.time - this.lockExplosion.length * 0.5f)
            {
                this.lockExplosionTime = Time.time;
                playSound(this.lockExplosion);
            }
        }

        public void playChocolate()
        {
            if (this.chocolateTime < Time.time - this.chocolate.length * 0.5f)
            {
                this.chocolateTime = Time.time;
                playSound(this.chocolate);
            }
        }

        public void playSugar()
        {
            if (this.sugarTime < Time.time - this.sugar.length * 0.5f)
            {
                this.sugarTime = Time.time;
                playSound(this.sugar);
            }
        }

        public void playHoney()
        {
            if (this.honeyTime < Time.time - this.honey.length * 0.5f)
            {
                this.honeyTime = Time.time;
                playSound(this.honey);
            }
        }

        public void playHoney2()
        {
            if (this.honey2Time < Time.time - this.honey2.length * 0.5f)
            {
                this.honey2Time = Time.time;
                playSound(this.honey2);
            }
        }

        public void playBiscuit()
        {
            if (this.biscuitTime < Time.time - this.biscuit.length * 0.5f)
            {
                this.biscuitTime = Time.time;
                playSound(this.biscuit);
            }
        }

        public void playHint()
        {
            playSound(hint);
        }

        /// <summary>
        /// The closing clip follows 2 s later through the delayed overload.
        /// </summary>
        public void playNomatch()
        {
            playSound(nomatchIn);
            playSound(nomatchOut, 2);
        }

        public void playSwipe()
        {
            playSound(swipe);
        }

        public void playWrongMove()
        {
            playSound(wrongMove);
        }

        public void playBonusTime()
        {
            playSound(bonusTime);
        }

        public void playLevelCompleted()
        {
            playSound(levelCompleted);
        }


        public void playLevelFailed()
        {
            playSound(levelFailed);
        }

        public void playBoosterSingle()
        {
            playSound(boosterSingle);
        }

        public void playBoosterRow()
        {
            playSound(boosterRow);
        }

        /// <summary>
        /// Interface and purchase sounds play immediately on every call.
        /// </summary>
        public void playButtonClick()
        {
            playSound(buttonClick);
        }

        /// <summary>
        /// Applies the current sound and music settings to both sources. Music is started only when
        /// a clip is set and is not already playing, and when music is turned off it is paused and
        /// muted.
        /// </summary>
        public void refresh()
        {
            if (Rainbow.GameManager.Instance.SoundOn)
            {
                efxSound.mute = false;
            }
            else
            {
                efxSound.mute = true;
            }

            if (Rainbow.GameManager.Instance.MusicOn)
            {
                musicSound.mute = false;
                if (musicSound.clip != null && !musicSound.isPlaying)
                {
                    musicSound.Play();
                }
            }
            else
            {
                if (musicSound.isPlaying)
                {
                    musicSound.Pause();
                }
                musicSound.mute = true;
            }
        }

        public void playPopupIn()
        {
            playSound(popupIn);
        }

        public void playPopupOut()
        {
            playSound(popupOut);
        }

        public void playBuyCoin()
        {
            playSound(this.buyCoin);
        }

        public void playBuyBooster()
        {
            playSound(this.buyBooster);
        }
    }
}
