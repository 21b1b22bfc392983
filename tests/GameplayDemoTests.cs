/*
 * Puts components that no scene uses onto new objects in a running Map Scene, then runs frames and
 * checks what each changed: transforms, a sprite's fade and destruction, log lines, a line
 * renderer's points, a text's angle and animator states. Add only builds a bare GameObject with
 * the component, so each test fills in the references the component reads before its first Wait,
 * when frames start to run.
 */
using System.Globalization;
using TMPro;
using UnityEngine;
using Xunit;
using dortatia;

namespace Tests
{
    /// <summary>
    /// Scripts no scene of the game uses: each is put on an object of a running scene, as the
    /// engine would, and frames are run.
    /// </summary>
    public class GameplayDemoTests : GameTest
    {
        static T Add<T>(string name) where T : Component
        {
            return new GameObject(name).AddComponent<T>();
        }

        [Fact]
        public void SpriteMaskExamplesTurnScaleSwingAndFadeAway()
        {
            Start("Map Scene");
            SpriteMaskExample06Rotator rotator = Add<SpriteMaskExample06Rotator>("Rotator");
            rotator.clockwise = new[] { new GameObject("A").transform };
            rotator.counterclockwise = new[] { new GameObject("B").transform };
            SpriteMaskExample06Scaller scaller = Add<SpriteMaskExample06Scaller>("Scaller");
            scaller.target = new GameObject("C").transform;
            SpriteMaskExample06Translator translator = Add<SpriteMaskExample06Translator>("Translator");
            translator.target = new GameObject("D").transform;
            translator.target.localPosition = new Vector3(1, 1, 0);
            translator.min = new Vector2(0, 0);
            translator.max = new Vector2(2, 1);
            SpriteMaskExample07DestroyBlood blood = Add<SpriteMaskExample07DestroyBlood>("Blood");
            blood.sr = blood.gameObject.AddComponent<SpriteRenderer>();

            // After 1.5 s the two transforms have turned 15 degrees each way. The counterclockwise
            // one reads 345 because eulerAngles gives angles from 0 to 360.
            Wait(1.5f);
            Assert.Equal(15f, rotator.clockwise[0].eulerAngles.z, 0.5f);
            Assert.Equal(345f, rotator.counterclockwise[0].eulerAngles.z, 0.5f);
            // The expected scale and position are built from Time.time after the wait, so they
            // hold for whatever time the frames actually reached.
            float sin = Mathf.Sin(Time.time);
            Assert.Equal(new Vector3(1 - 0.2f * sin, 1 + 0.2f * sin, 0), scaller.target.localScale);
            Assert.Equal(new Vector3(1 + 2 * sin, 1 + sin, 0), translator.target.localPosition);
            Assert.Equal(0.5f, blood.sr.color.a, 0.05f);

            Wait(1.6f);
            // This uses Unity's overloaded equality, which is true for a destroyed object. So it
            // checks that the component and its renderer were destroyed by 3.1 s, not that the
            // references were cleared.
            Assert.True(blood == null);
            Assert.True(blood.sr == null);
        }

        [Fact]
        public void TestScriptsLightningPrototypeCustomerAndMainCharacter()
        {
            Start("Map Scene");
            Test test = Add<Test>("Test");
            test.render = test.gameObject.AddComponent<SpriteRenderer>();
            ((SpriteRenderer)test.render).sprite = Sprite.Create(new Texture2D(12, 12), new Rect(0, 0, 12, 12), new Vector2(0.5f, 0.5f), 10f);
            TestClass order = Add<TestClass>("Test Class");
            LightningBolt2 bolt = Add<LightningBolt2>("Bolt");
            bolt.lineRenderer = bolt.gameObject.AddComponent<LineRenderer>();
            bolt.test2 = new GameObject("End").transform;
            bolt.test2.position = new Vector3(3, 4, 0);
            bolt.test = new GameObject("Angle").AddComponent<TextMeshPro>();

            Wait(0.1f);
            Assert.Contains("Warning: 1.2", Host.Log);
            Assert.Equal(8, order.i);
            Assert.Equal(100, bolt.lineRenderer.positionCount);
            Assert.Equal(Vector3.zero, bolt.lineRenderer.GetPosition(0));
            Assert.Equal(new Vector3(3, 4, 0), bolt.lineRenderer.GetPosition(99));
            // The end's bearing from straight up, (3, 4) from the origin.
            Assert.Equal(36.87f, float.Parse(bolt.test.text, CultureInfo.InvariantCulture), 0.01f);
            Wait(2);
            Assert.Equal(9, order.i);
            // Warning: 9 must be absent at 2.1 s and present at 3.1 s, which pins that log line
            // between those times, after the counter has reached 9.
            Assert.DoesNotContain("Warning: 9", Host.Log);
            Wait(1);
            Assert.Contains("Warning: 9", Host.Log);

            FruitCustomer customer = Add<FruitCustomer>("Customer");
            customer.avatar1 = new GameObject("Walking");
            customer.avatar2 = new GameObject("Waiting");
            customer.avatar2.SetActive(false);
            customer.animator1 = customer.avatar1.AddComponent<Animator>();
            // Calling goToQueue then buttonClicked leaves the walking avatar hidden, the waiting
            // one shown and animator1 in its waiting state. Because avatar2 starts inactive, its
            // activeSelf proves the switch.
            customer.goToQueue();
            customer.buttonClicked();
            Assert.False(customer.avatar1.activeSelf);
            Assert.True(customer.avatar2.activeSelf);
            Assert.Equal("anim1_waiting", customer.animator1.lastState);

            MainCharacter character = Add<MainCharacter>("Character");
            character.animator = character.gameObject.AddComponent<Animator>();
            // appear places the character at (0, 5.5, 0) in world space and plays its appear
            // state; win then replaces that last state.
            character.appear();
            Assert.Equal(new Vector3(0, 5.5f, 0), character.transform.position);
            Assert.Equal("Character1_anim1_appear", character.animator.lastState);
            character.win();
            Assert.Equal("Character1_anim1_win", character.animator.lastState);
        }
    }
}
