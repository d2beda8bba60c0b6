/*
 * Forwards move assignment and swapping of native value types to Module1.MoveAssign and
 * Module1.Swap, passing both pointers unchanged in the order received.
 */
namespace std
{
    using ZENLEVIO.FpCommManaged;
    using System.Runtime.CompilerServices;
    using Microsoft.VisualC;

    internal struct NativeMoveAssigner
    {
        [SpecialName]
        public static unsafe void MoveAssign(NativeMoveAssigner* target, NativeMoveAssigner* source)
        {
            Module1.MoveAssign(target, source);
        }
    }

    internal struct NativeSwapper
    {
        [SpecialName]
        public static unsafe void SwapWith(NativeSwapper* left, NativeSwapper* right)
        {
            Module1.Swap(left, right);
        }
    }
}
