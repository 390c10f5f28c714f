// Stand-in for the Unity engine, which no package registry serves and which is not rebuilt here:
// the attribute and the playable types that the behaviours in src/ use, as wrappers over native
// objects, with playback state that the host sets.
using System;
using Il2CppInterop.Runtime.InteropTypes;

namespace UnityEngine
{
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName)
        {
        }
    }
}

namespace UnityEngine.Playables
{
    public class PlayableAsset : Il2CppObjectBase
    {
        public PlayableAsset(IntPtr pointer)
            : base(pointer)
        {
        }
    }

    public class PlayableDirector : Il2CppObjectBase
    {
        public PlayableDirector(IntPtr pointer)
            : base(pointer)
        {
        }

        /// <summary>
        /// The graph of the current playback, which the host sets as playback runs.
        /// </summary>
        public PlayableGraph playableGraph { get; set; }
    }

    /// <summary>
    /// A graph the host has built, or the default one of a director that has built none, which is
    /// invalid and, as in the engine, throws when queried.
    /// </summary>
    public struct PlayableGraph
    {
        private readonly bool valid;
        private readonly bool done;

        public PlayableGraph(bool done)
        {
            valid = true;
            this.done = done;
        }

        public bool IsValid()
        {
            return valid;
        }

        /// <summary>
        /// True once the host has marked playback done.
        /// </summary>
        public bool IsDone()
        {
            if (!valid)
            {
                throw new InvalidOperationException("The PlayableGraph is invalid.");
            }
            return done;
        }
    }
}
