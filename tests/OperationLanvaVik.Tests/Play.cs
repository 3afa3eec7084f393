/*
 * Drives the real game under xUnit from scripted iterators, feeding it input through a virtual SDL
 * controller and keyboard events. Run builds a new OperationEngine, resets the pad and adds a
 * Driver component whose Update advances the script once per frame. Scripts read and write the
 * game's private fields through the reflection helpers and yield nested helpers such as Press,
 * Until, Hunt and Lose. Each test's constructor points HOME at a new temporary folder before its
 * game starts. Pad state is static and shared by every game, so Attach puts it back at rest on
 * each Run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using OperationLanvaVik;
using Xunit;

// One game window at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OperationLanvaVik.Tests
{
    /// <summary>
    /// A virtual SDL game controller, the pad the game reads as PlayerIndex.One.
    /// </summary>
    static class Pad
    {
        const string SDL = "libSDL2-2.0.so.0";
        [DllImport(SDL)] static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
        [DllImport(SDL)] static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport(SDL)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport(SDL)] static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);
        [DllImport(SDL)] static extern int SDL_PushEvent(byte[] sdlEvent);

        /// <summary>
        /// Button indices follow SDL's game controller button order, and axis indices its axis
        /// order, so the game reads them as the named controls.
        /// </summary>
        public const int A = 0, B = 1, X = 2, Start = 6, DPadUp = 11, DPadDown = 12, DPadLeft = 13, DPadRight = 14;
        public const int LeftX = 0, LeftY = 1, LeftTrigger = 4, RightTrigger = 5;
        // A trigger's whole range is the virtual axis' range, so 0 reads half pressed.
        public const short Released = -32768;

        /// <summary>
        /// Opened once per process and reused by every later test; it stays zero until the first
        /// Attach.
        /// </summary>
        static IntPtr joystick;

        public static void Attach()
        {
            if (joystick == IntPtr.Zero)
            {
                // Type 1 asks for a game controller with 6 axes, 15 buttons and no hats; these
                // counts bound the loops in Release.
                joystick = SDL_JoystickOpen(SDL_JoystickAttachVirtual(1, 6, 15, 0));
            }
            Release();
        }

        public static void Release()
        {
            for (int button = 0; button < 15; button++)
            {
                Button(button, false);
            }
            for (int axis = 0; axis < 6; axis++)
            {
                // Sticks rest at centre 0, while triggers, axes 4 and 5, rest at Released so they
                // read as not pressed.
                Axis(axis, axis < LeftTrigger ? (short)0 : Released);
            }
        }

        public static void Button(int button, bool down)
        {
            SDL_JoystickSetVirtualButton(joystick, button, (byte)(down ? 1 : 0));
        }

        public static void Axis(int axis, short value)
        {
            SDL_JoystickSetVirtualAxis(joystick, axis, value);
        }

        /// <summary>
        /// Queues a keyboard event, SDL_KEYDOWN or SDL_KEYUP, for an SDL key code.
        /// </summary>
        public static void Key(int key, bool down)
        {
            // 56 bytes covers an SDL_Event; offset 0 takes the event type, byte 12 the pressed
            // state and offset 20 the key symbol of SDL's keyboard event layout.
            byte[] sdlEvent = new byte[56];
            BitConverter.GetBytes(down ? 0x300 : 0x301).CopyTo(sdlEvent, 0);
            sdlEvent[12] = (byte)(down ? 1 : 0);
            BitConverter.GetBytes(key).CopyTo(sdlEvent, 20);
            SDL_PushEvent(sdlEvent);
        }
    }

    /// <summary>
    /// Runs the real game with a script: an iterator that yields once a frame, or yields another
    /// iterator to run it first. The script runs after the scenes in each Update. Software GL
    /// draws about 30 frames a second, so only every 20th frame is drawn.
    /// </summary>
    public abstract class GameTest
    {
        // A game that is disposed, or finalized, breaks the next one's window: every game is kept.
        static readonly List<OperationEngine> games = new List<OperationEngine>();

        protected OperationEngine game;
        /// <summary>
        /// Path of the high score file under this test's temporary HOME.
        /// </summary>
        protected readonly string table;

        protected GameTest()
        {
            string home = Path.Combine(Path.GetTempPath(), "olv-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            // A fresh HOME for each test keeps one test's saved games and scores out of the next.
            Environment.SetEnvironmentVariable("HOME", home);
            table = Path.Combine(home, "SavedGames", "OperationLanvaVik", "OLanvaVikHS.xml");
            // Trial mode is simulated for every game these tests start.
            Guide.SimulateTrialMode = true;
        }

        /// <summary>
        /// Runs the script as a stack of enumerators. The top one is advanced; a yielded
        /// IEnumerable is pushed and runs to its end before its parent resumes, and any other
        /// yielded value, null included, ends this frame's step. For example, Press yields
        /// Frames(3), so the stack grows to script, Press, Frames and the button stays down for
        /// three frames.
        /// </summary>
        class Driver : GameComponent
        {
            readonly Stack<IEnumerator> steps = new Stack<IEnumerator>();
            readonly Stopwatch clock = Stopwatch.StartNew();
            readonly double seconds;
            int frame;
            public Exception Error;

            public Driver(Game game, IEnumerable script, double seconds) : base(game)
            {
                steps.Push(script.GetEnumerator());
                this.seconds = seconds;
            }

            public override void Update(GameTime gameTime)
            {
                try
                {
                    // The limit counts wall-clock time from construction, so a script stuck in
                    // Until ends with a TimeoutException instead of running forever.
                    if (clock.Elapsed.TotalSeconds > seconds)
                    {
                        throw new TimeoutException("the script did not finish in time");
                    }
                    // frame counts from 1, so only frames 20, 40, 60 and so on are drawn, and the
                    // other nineteen of each twenty skip Draw.
                    if (++frame % 20 != 0)
                    {
                        Game.SuppressDraw();
                    }
                    while (steps.Count > 0)
                    {
                        if (!steps.Peek().MoveNext())
                        {
                            steps.Pop();
                        }
                        else if (steps.Peek().Current is IEnumerable inner)
                        {
                            steps.Push(inner.GetEnumerator());
                        }
                        else
                        {
                            return;
                        }
                    }
                    // Reached only once the whole script has finished; exiting lets game.Run
                    // return inside Run.
                    Game.Exit();
                }
                catch (Exception e)
                {
                    // Any exception, failed asserts included, is kept, and the game exits so Run
                    // can rethrow it on the test thread.
                    Error = e;
                    Game.Exit();
                }
            }
        }

        protected void Run(Func<IEnumerable> script, double seconds = 60)
        {
            game = new OperationEngine();
            games.Add(game);
            // With the fixed time step off, Update runs once per frame at whatever rate frames
            // come.
            game.IsFixedTimeStep = false;
            // Attach comes before the game's first Update, so every button and axis is at rest
            // when the script starts.
            Pad.Attach();
            Driver driver = new Driver(game, script(), seconds);
            game.Components.Add(driver);
            game.Run();
            if (driver.Error != null)
            {
                // Rethrows with the original stack trace, so xUnit reports the line where the
                // script failed.
                ExceptionDispatchInfo.Capture(driver.Error).Throw();
            }
        }

        protected static int Kills(GameScene stage)
        {
            // Both counters are read by reflection and must be int fields.
            return (int)Get(stage, "birdsWithoutSpice") + (int)Get(stage, "birdsWithSpice");
        }

        protected static bool Flag(GameScene stage, string field)
        {
            return (bool)Get(stage, field);
        }

        /// <summary>
        /// Shoots nothing until the stage's level fails, going on to the next level when one passes.
        /// </summary>
        protected static IEnumerable Lose(GameScene stage)
        {
            while (!Flag(stage, "gameLevelFailed"))
            {
                if (Flag(stage, "gameLevelPassed"))
                {
                    yield return Press(Pad.A);
                }
                yield return null;
            }
        }

        protected static Vector2 Aim(GameScene stage)
        {
            // Shifts vScope by (1280, 720) into the space the targets are given in; Hunt measures
            // each target's offset from this point.
            return new Vector2(1280, 720) + (Vector2)Get(stage, "vScope");
        }

        /// <summary>
        /// Holds the scope, steers the aim to the nearest target and fires while the aim is on it:
        /// RT, the D-pad and X in Matterhorn; LT, the left stick and RT in Fiji.
        /// </summary>
        protected static IEnumerable Hunt(GameScene stage, Func<IEnumerable<Vector2>> targets, Func<bool> done)
        {
            bool fiji = stage is GameSceneFiji;
            // The scope trigger is held fully pressed for the whole hunt and is only let go by
            // Pad.Release at the end.
            Pad.Axis(fiji ? Pad.LeftTrigger : Pad.RightTrigger, 32767);
            bool fired = false;
            while (!done())
            {
                Vector2 aim = Aim(stage);
                // off is the offset from the aim to the nearest target. With no targets it is NaN,
                // so every comparison below is false and nothing is steered or fired.
                Vector2 off = targets().Select(t => t - aim).OrderBy(t => t.Length()).FirstOrDefault(new Vector2(float.NaN));
                if (fiji)
                {
                    // A dead zone of 3 pixels applies on each axis: off.X = 10 pushes fully right,
                    // while off.X = -2 leaves the stick centred.
                    Pad.Axis(Pad.LeftX, (short)(off.X > 3 ? 32767 : off.X < -3 ? -32768 : 0));
                    Pad.Axis(Pad.LeftY, (short)(off.Y > 3 ? 32767 : off.Y < -3 ? -32768 : 0));
                }
                else
                {
                    Pad.Button(Pad.DPadRight, off.X > 3);
                    Pad.Button(Pad.DPadLeft, off.X < -3);
                    Pad.Button(Pad.DPadDown, off.Y > 3);
                    Pad.Button(Pad.DPadUp, off.Y < -3);
                }
                // fired turns off after any frame it was on. While the aim is within 40 pixels on
                // both axes, the fire control is therefore pressed every other frame, each time as
                // a new press.
                fired = !fired && Math.Abs(off.X) < 40 && Math.Abs(off.Y) < 40;
                if (fiji)
                {
                    Pad.Axis(Pad.RightTrigger, fired ? (short)32767 : Pad.Released);
                }
                else
                {
                    Pad.Button(Pad.X, fired);
                }
                yield return null;
            }
            // Reached only when done() returns true; this also releases the held trigger and
            // centres the sticks.
            Pad.Release();
        }

        protected static IEnumerable Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                yield return null;
            }
        }

        protected static IEnumerable Until(Func<bool> condition)
        {
            while (!condition())
            {
                yield return null;
            }
        }

        protected static IEnumerable Press(int button)
        {
            Pad.Button(button, true);
            // Three frames down and then three up let the game see both the press and the release
            // across separate Updates.
            yield return Frames(3);
            Pad.Button(button, false);
            yield return Frames(3);
        }

        /// <summary>
        /// Skips the intro and takes control with pad one.
        /// </summary>
        protected IEnumerable ToMenu()
        {
            yield return Press(Pad.A);
            // Waits until the game has set highScores.
            yield return Until(() => game.highScores != null);
        }

        /// <summary>
        /// Chooses Start Game, with the Matterhorn stage's random numbers seeded.
        /// </summary>
        protected IEnumerable StartGame()
        {
            yield return ToMenu();
            // Seeding Matterhorn's random field with 1 before the press makes its random numbers
            // repeat from run to run.
            Set(game.sceneMatterhorn, "random", new Random(1));
            yield return Press(Pad.A);
            Assert.True(game.sceneMatterhorn.Enabled && game.sceneMatterhorn.Visible);
            Assert.False(game.sceneMenu.Visible);
        }

        static FieldInfo Field(object owner, string field)
        {
            FieldInfo info;
            // Looks for the field on the runtime type first, then on each base type in turn, so
            // fields declared in a base class are found too.
            for (Type type = owner.GetType(); (info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)) == null; type = type.BaseType)
            {
            }
            return info;
        }

        protected static object Get(object owner, string field)
        {
            return Field(owner, field).GetValue(owner);
        }

        protected static void Set(object owner, string field, object value)
        {
            Field(owner, field).SetValue(owner, value);
        }

        protected static object Call(object owner, string method, params object[] arguments)
        {
            // Searches the runtime type for a non-public instance or static method by name; the
            // arguments go to Invoke as given.
            return owner.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic)
                .Invoke(owner, arguments);
        }
    }
}
