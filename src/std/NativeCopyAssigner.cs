/*
 * Forwards copy assignment of the native value type to Module1.CopyAssign, passing the target and
 * source pointers in that order.
 */
namespace std
{
    using ZENLEVIO.FpCommManaged;
    using System.Runtime.CompilerServices;
    using Microsoft.VisualC;

    internal struct NativeCopyAssigner
    {
        [SpecialName]
        public static unsafe void CopyAssign(NativeCopyAssigner* target, NativeCopyAssigner* source)
        {
            Module1.CopyAssign(target, source);
        }
    }
}
