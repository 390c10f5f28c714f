/*
 * Checks PlayTimelineHold against director playback set by hand. The first test steps the graph
 * from the default invalid one to playing to done. It expects NextStateLink to stay null until
 * playback is done and then be the behaviour's own stateLink. The theory starts with playback
 * already done and expects the state to stay held whenever the director, the asset or the link is
 * null.
 */
using System;
using Arbor;
using Il2CppInterop.Runtime;
using UnityEngine.Playables;
using Xunit;

namespace CustomTimeline.ArborExtension.Tests
{
    public class PlayTimelineHoldTests
    {
        /// <summary>
        /// Also used by the one-shot tests as their source of fresh native pointers.
        /// </summary>
        internal static IntPtr NativeObject()
        {
            return IL2CPP.il2cpp_object_new(IL2CPP.GetIl2CppClass("UnityEngine.CoreModule.dll", "UnityEngine", "Object"));
        }

        [Fact]
        public void ChangesStateThroughStateLinkOnceTheDirectorIsDone()
        {
            var hold = new PlayTimelineHold
            {
                playableDirector = new PlayableDirector(NativeObject()),
                playableAsset = new PlayableAsset(NativeObject()),
                stateLink = new StateLink(NativeObject()),
            };
            hold.OnStateBegin();
            hold.OnStateUpdate();
            hold.OnStateLateUpdate();
            // The director has no graph yet, so these calls meet the default invalid graph, whose
            // IsDone throws.
            Assert.Null(hold.NextStateLink);

            hold.playableDirector.playableGraph = new PlayableGraph(false);
            hold.OnStateLateUpdate();
            Assert.Null(hold.NextStateLink);

            hold.playableDirector.playableGraph = new PlayableGraph(true);
            hold.OnStateUpdate();
            hold.OnStateLateUpdate();
            // Same checks for the very wrapper object, not just an equal pointer.
            Assert.Same(hold.stateLink, hold.NextStateLink);
        }

        [Theory]
        [InlineData(false, true, true)]
        [InlineData(true, false, true)]
        [InlineData(true, true, false)]
        public void StaysHeldAfterPlaybackIsDoneWhenAReferenceIsUnset(bool withDirector, bool withAsset, bool withLink)
        {
            // The graph is done from the start, so only the unset reference can keep the state
            // held.
            var director = new PlayableDirector(NativeObject()) { playableGraph = new PlayableGraph(true) };
            var hold = new PlayTimelineHold
            {
                playableDirector = withDirector ? director : null,
                playableAsset = withAsset ? new PlayableAsset(NativeObject()) : null,
                stateLink = withLink ? new StateLink(NativeObject()) : null,
            };
            hold.OnStateBegin();
            hold.OnStateLateUpdate();
            Assert.Null(hold.NextStateLink);
        }
    }
}
