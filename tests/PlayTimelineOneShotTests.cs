/*
 * Checks PlayTimelineOneShot as a wrapper over native memory. Field properties must read and write
 * the object itself, and methods must run the body registered for their token on this object's
 * pointer. A throwing body must surface as Il2CppException, and a zero pointer must throw
 * NullReferenceException before any body runs. xUnit builds a new instance for each test, and its
 * constructor re-registers recording bodies for five tokens. These replace the previous test's
 * bodies, so each test's calls list gathers only its own calls, in order.
 */
using System;
using System.Collections.Generic;
using Arbor;
using CustomTimeline.Domain;
using Il2CppInterop.Runtime;
using UnityEngine.Playables;
using Xunit;

namespace CustomTimeline.ArborExtension.Tests
{
    /// <summary>
    /// One class, so that these tests run one at a time on the shared stand-in runtime. Each test
    /// gives the native methods bodies that record the calls it makes.
    /// </summary>
    public unsafe class PlayTimelineOneShotTests
    {
        /// <summary>
        /// The same triple as in example/Program.cs, so the runtime's class table returns the one
        /// shared handle.
        /// </summary>
        private static readonly IntPtr Class = IL2CPP.GetIl2CppClass("CustomTimeline.ArborExtension.dll", "CustomTimeline.ArborExtension", "PlayTimelineOneShot");

        private readonly List<string> calls = new List<string>();

        public PlayTimelineOneShotTests()
        {
            Record(100663302, "OnStateAwake");
            Record(100663303, "OnStateBegin");
            Record(100663304, "OnStateEnd");
            Record(100663305, ".ctor");
            Record(100663306, "_OnStateAwake_b__5_0");
        }

        private void Record(int token, string name)
        {
            IL2CPP.SetNativeMethodBody(IL2CPP.GetIl2CppMethodByToken(Class, token), (obj, args) =>
            {
                // Records the name and object pointer, plus the first argument pointer when there
                // is an args array, matching the strings expected below.
                calls.Add(args == null ? $"{name} {obj}" : $"{name} {obj} {*(IntPtr*)args}");
                return IntPtr.Zero;
            });
        }

        [Fact]
        public void FieldsAreReadAndWrittenInTheNativeObject()
        {
            var oneShot = new PlayTimelineOneShot();
            // A new object's memory is zeroed, so unset references read null and the bool reads
            // false.
            Assert.Null(oneShot.playableDirector);
            Assert.Null(oneShot._timelineDynamicBinding);
            Assert.False(oneShot.nowPlaying);

            var director = new PlayableDirector(PlayTimelineHoldTests.NativeObject());
            var asset = new PlayableAsset(PlayTimelineHoldTests.NativeObject());
            var link = new StateLink(PlayTimelineHoldTests.NativeObject());
            var binding = new ITimelineDynamicBinding(PlayTimelineHoldTests.NativeObject());
            oneShot.playableDirector = director;
            oneShot.playableAsset = asset;
            oneShot.stateLink = link;
            oneShot._timelineDynamicBinding = binding;
            oneShot.nowPlaying = true;

            // A second wrapper over the same pointer, so values read through it must live in the
            // native object, not in the first wrapper.
            var view = new PlayTimelineOneShot(oneShot.Pointer);
            Assert.Equal(director.Pointer, view.playableDirector.Pointer);
            Assert.Equal(asset.Pointer, view.playableAsset.Pointer);
            Assert.Equal(link.Pointer, view.stateLink.Pointer);
            Assert.Equal(binding.Pointer, view._timelineDynamicBinding.Pointer);
            Assert.True(view.nowPlaying);
            // Each read builds a new wrapper, so two reads are distinct objects even though they
            // hold one pointer.
            Assert.NotSame(view.playableDirector, view.playableDirector);

            oneShot.playableAsset = null;
            oneShot.nowPlaying = false;
            // The null written through oneShot reads as null through view, while the untouched
            // director slot still reads back unchanged.
            Assert.Null(view.playableAsset);
            Assert.False(view.nowPlaying);
            Assert.Equal(director.Pointer, view.playableDirector.Pointer);

            *(byte*)(oneShot.Pointer + (int)IL2CPP.il2cpp_field_get_offset(IL2CPP.GetIl2CppField(Class, "nowPlaying"))) = 2;
            // The byte written at the nowPlaying slot is 2, not 1, so the read must count any
            // nonzero byte as true.
            Assert.True(oneShot.nowPlaying);
        }

        [Fact]
        public void MethodsRunTheirNativeBodiesOnThisObject()
        {
            var oneShot = new PlayTimelineOneShot();
            var director = new PlayableDirector(PlayTimelineHoldTests.NativeObject());
            oneShot.OnStateAwake();
            oneShot.OnStateBegin();
            oneShot._OnStateAwake_b__5_0(director);
            oneShot.OnStateEnd();
            var view = new PlayTimelineOneShot(oneShot.Pointer);

            IntPtr self = oneShot.Pointer;
            // The first pointer-sized word of the object is its class handle, written there by
            // il2cpp_object_new.
            Assert.Equal(Class, *(IntPtr*)self);
            Assert.Equal(self, view.Pointer);
            // .ctor comes first, from construction, then each call in the order made, and
            // _OnStateAwake_b__5_0 carries the director pointer as its first argument.
            Assert.Equal(new[]
            {
                $".ctor {self}",
                $"OnStateAwake {self}",
                $"OnStateBegin {self}",
                $"_OnStateAwake_b__5_0 {self} {director.Pointer}",
                $"OnStateEnd {self}",
            }, calls);
        }

        [Fact]
        public void ANativeExceptionComesBackAsIl2CppException()
        {
            var oneShot = new PlayTimelineOneShot();
            // Replaces the body registered as OnStateBegin. il2cpp_runtime_invoke catches the
            // throw and hands it back as a GCHandle in exc, and RaiseExceptionIfNecessary rethrows
            // it with the same message.
            IL2CPP.SetNativeMethodBody(IL2CPP.GetIl2CppMethodByToken(Class, 100663303), (obj, args) => throw new InvalidOperationException("no timeline"));

            var exception = Assert.Throws<Il2CppException>(() => oneShot.OnStateBegin());
            Assert.Equal("no timeline", exception.Message);
        }

        [Fact]
        public void AWrapperOverNoNativeObjectThrowsBeforeAnythingNativeRuns()
        {
            // A wrapper over a zero pointer, with no native object behind it.
            var none = new PlayTimelineOneShot(IntPtr.Zero);

            Assert.Throws<NullReferenceException>(() => none.OnStateAwake());
            Assert.Throws<NullReferenceException>(() => none._OnStateAwake_b__5_0(null));
            Assert.Throws<NullReferenceException>(() => none.playableDirector);
            Assert.Throws<NullReferenceException>(() => none.nowPlaying = true);
            // No body may have run, the .ctor included, because every call throws before reaching
            // native code.
            Assert.Empty(calls);
        }
    }
}
