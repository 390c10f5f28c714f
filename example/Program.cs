/*
 * Runs two demonstrations on PlayTimelineHold and PlayTimelineOneShot and prints what happens at
 * each step. PlayHold creates a hold over a fresh director and asset and the given link, then
 * drives it frame by frame. It gives the director a graph that is playing at PlayFrame and done
 * from DoneFrame, and ends the state once NextStateLink names a link. PlayOneShot first gives each
 * native method of PlayTimelineOneShot a body that prints the object pointer and any first
 * argument. It then writes the object's fields, reads them back and calls its methods.
 */
using System;
using Arbor;
using CustomTimeline.Domain;
using Il2CppInterop.Runtime;
using UnityEngine.Playables;

namespace CustomTimeline.ArborExtension.Example
{
    /// <summary>
    /// Plays the host's part on the stand-ins in stubs/: Unity and Arbor driving PlayTimelineHold,
    /// and the game's IL2CPP runtime running PlayTimelineOneShot's native methods.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Before this frame the director keeps its default graph, which is invalid and throws if
        /// IsDone is asked.
        /// </summary>
        private const int PlayFrame = 2;
        /// <summary>
        /// With PlayFrame 2 and DoneFrame 3, frame 1 has no graph, frame 2 is playing and frames 3
        /// to 6 are done.
        /// </summary>
        private const int DoneFrame = 3;
        private const int MaxFrames = 6;

        /// <summary>
        /// Allocates a zeroed object of the UnityEngine Object class, giving each wrapper its own
        /// distinct non-zero pointer.
        /// </summary>
        private static IntPtr NativeObject()
        {
            return IL2CPP.il2cpp_object_new(IL2CPP.GetIl2CppClass("UnityEngine.CoreModule.dll", "UnityEngine", "Object"));
        }

        private static void PlayHold(StateLink stateLink)
        {
            var director = new PlayableDirector(NativeObject());
            var hold = new PlayTimelineHold
            {
                playableDirector = director,
                playableAsset = new PlayableAsset(NativeObject()),
                stateLink = stateLink,
            };
            hold.OnStateBegin();
            for (int frame = 1; frame <= MaxFrames; frame++)
            {
                if (frame >= PlayFrame)
                {
                    // Frame 2 gets PlayableGraph(false), and frames 3 and later get
                    // PlayableGraph(true).
                    director.playableGraph = new PlayableGraph(frame >= DoneFrame);
                }
                hold.OnStateUpdate();
                hold.OnStateLateUpdate();
                // IsValid is tested first because IsDone throws on the default graph of frame 1.
                string playback = !director.playableGraph.IsValid() ? "not started" : director.playableGraph.IsDone() ? "done" : "playing";
                // NextStateLink stays null until a ChangeState names a link, and a
                // ChangeState(null) reads the same, so either way the state is held another frame.
                if (hold.NextStateLink == null)
                {
                    Console.WriteLine($"  frame {frame}: playback {playback}, state held");
                    continue;
                }
                Console.WriteLine($"  frame {frame}: playback {playback}, changed state to link 0x{hold.NextStateLink.Pointer:X}");
                // The transition is carried out by ending the state and leaving the loop.
                hold.OnStateEnd();
                return;
            }
            // Reached only when no frame up to MaxFrames produced a link.
            Console.WriteLine($"  state still held after playback is done, {MaxFrames} frames");
        }

        private static unsafe void PlayOneShot()
        {
            // The same assembly, namespace and class triple always returns the same class handle,
            // so the bodies set below land on that class's method handles.
            IntPtr clazz = IL2CPP.GetIl2CppClass("CustomTimeline.ArborExtension.dll", "CustomTimeline.ArborExtension", "PlayTimelineOneShot");
            (int Token, string Name)[] methods =
            {
                (100663302, "OnStateAwake"),
                (100663303, "OnStateBegin"),
                (100663304, "OnStateEnd"),
                (100663305, ".ctor"),
                (100663306, "_OnStateAwake_b__5_0"),
            };
            foreach (var (token, name) in methods)
            {
                // Each body reads only the first argument pointer, and only when the args array is
                // not null.
                IL2CPP.SetNativeMethodBody(IL2CPP.GetIl2CppMethodByToken(clazz, token), (obj, args) =>
                {
                    string argument = args == null ? "" : $" with argument 0x{*(IntPtr*)args:X}";
                    Console.WriteLine($"  native {name} ran on 0x{obj:X}{argument}");
                    // Zero is also what il2cpp_runtime_invoke returns for a method that has no
                    // body.
                    return IntPtr.Zero;
                });
            }

            // The bodies are in place before construction, so a native .ctor run from the
            // constructor is printed too.
            var oneShot = new PlayTimelineOneShot();
            var director = new PlayableDirector(NativeObject());
            oneShot.playableDirector = director;
            oneShot.playableAsset = new PlayableAsset(NativeObject());
            oneShot.stateLink = new StateLink(NativeObject());
            oneShot._timelineDynamicBinding = new ITimelineDynamicBinding(NativeObject());
            oneShot.nowPlaying = true;
            // Each read prints the pointer read back, which can be compared with the pointers
            // written above.
            Console.WriteLine($"  playableDirector reads 0x{oneShot.playableDirector.Pointer:X}");
            Console.WriteLine($"  playableAsset reads 0x{oneShot.playableAsset.Pointer:X}");
            Console.WriteLine($"  stateLink reads 0x{oneShot.stateLink.Pointer:X}");
            Console.WriteLine($"  _timelineDynamicBinding reads 0x{oneShot._timelineDynamicBinding.Pointer:X}");
            Console.WriteLine($"  nowPlaying reads {oneShot.nowPlaying}");

            oneShot.OnStateAwake();
            oneShot.OnStateBegin();
            // Passes the director so that the printed argument is its pointer.
            oneShot._OnStateAwake_b__5_0(director);
            oneShot.OnStateEnd();

            // Writing null and reading it back shows whether a zero pointer reads as null.
            oneShot.playableAsset = null;
            Console.WriteLine($"  playableAsset set to null reads {(oneShot.playableAsset == null ? "null" : "not null")}");
        }

        public static void Main()
        {
            Console.WriteLine("PlayTimelineHold, playback done at frame " + DoneFrame + ":");
            PlayHold(new StateLink(NativeObject()));
            Console.WriteLine("PlayTimelineHold with no stateLink:");
            // The same frames with a null stateLink show what the hold does when it has no link to
            // change to.
            PlayHold(null);
            Console.WriteLine("PlayTimelineOneShot, on the game's native methods:");
            PlayOneShot();
        }
    }
}
