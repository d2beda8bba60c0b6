/*
 * Forwards move assignment and swapping of native value types to Module1.vf and Module1.zo,
 * passing both pointers unchanged in the order received.
 */
namespace std
{
    using ZENLEVIO.FpCommManaged;
    using System.Runtime.CompilerServices;
    using Microsoft.VisualC;

    internal struct NativeMoveAssigner
    {
        [SpecialName]
        public static unsafe void MoveAssign(NativeMoveAssigner* df1, NativeMoveAssigner* df2)
        {
            Module1.vf(df1, df2);
        }
    }

    internal struct NativeSwapper
    {
        [SpecialName]
        public static unsafe void SwapWith(NativeSwapper* df1, NativeSwapper* df2)
        {
            Module1.zo(df1, df2);
        }
    }
}
