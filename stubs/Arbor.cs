// Stand-in for Arbor, the Unity state machine asset, which no package registry serves: a state
// behaviour with the callbacks that the host calls, and a ChangeState that records the link so
// that the host can carry the transition out.
using System;
using Il2CppInterop.Runtime.InteropTypes;

namespace Arbor
{
    public class StateLink : Il2CppObjectBase
    {
        public StateLink(IntPtr pointer)
            : base(pointer)
        {
        }
    }

    public class StateBehaviour : Il2CppObjectBase
    {
        /// <summary>
        /// A behaviour written in plain source, with no native object behind it.
        /// </summary>
        public StateBehaviour()
            : base(IntPtr.Zero)
        {
        }

        public StateBehaviour(IntPtr pointer)
            : base(pointer)
        {
        }

        /// <summary>
        /// The link of the last ChangeState, for the host to carry out; null until one is asked.
        /// </summary>
        public StateLink NextStateLink { get; private set; }

        public virtual void OnStateAwake()
        {
        }

        public virtual void OnStateBegin()
        {
        }

        public virtual void OnStateEnd()
        {
        }

        public virtual void OnStateUpdate()
        {
        }

        public virtual void OnStateLateUpdate()
        {
        }

        public void ChangeState(StateLink nextStateLink)
        {
            NextStateLink = nextStateLink;
        }
    }
}
