using System;

namespace CustomTimeline.Domain
{
    /// <summary>
    /// Managed view of the native dynamic binding that a timeline behaviour holds. It is only
    /// built over a native pointer and handed on; none of its native members are called.
    /// </summary>
    public class ITimelineDynamicBinding : global::Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase
    {
        public ITimelineDynamicBinding(IntPtr pointer)
            : base(pointer)
        {
        }
    }
}
