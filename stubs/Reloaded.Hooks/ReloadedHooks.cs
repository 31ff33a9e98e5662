// Stand-in for the Reloaded.Hooks library, which no registry here serves: only the members that
// GarnoTec.HookContent calls, written for a 32-bit Windows process. A hook is a 5-byte jump over the
// start of a function that begins with the hot-patch prologue (mov edi,edi; push ebp; mov ebp,esp),
// as the Windows socket exports do, or with the jump of an earlier hook; the original function runs
// from a trampoline.
using System.Runtime.InteropServices;
using Reloaded.Hooks.Definitions;

namespace Reloaded.Hooks.Definitions.X86
{
    public enum CallingConventions { Stdcall }

    [AttributeUsage(AttributeTargets.Delegate)]
    public class FunctionAttribute : Attribute
    {
        public FunctionAttribute(CallingConventions callingConvention)
        {
        }
    }
}

namespace Reloaded.Hooks.Definitions
{
    public interface IHook<TFunction>
    {
        TFunction OriginalFunction { get; }
        IHook<TFunction> Activate();
    }
}

namespace Reloaded.Hooks
{
    public class ReloadedHooks
    {
        public static ReloadedHooks Instance { get; } = new();

        public IHook<TFunction> CreateHook<TFunction>(TFunction function, long functionAddress) where TFunction : Delegate =>
            new Hook<TFunction>(function, (nint)functionAddress);

        [DllImport("kernel32.dll")]
        internal static extern nint VirtualAlloc(nint address, nuint size, uint allocationType, uint protect);

        [DllImport("kernel32.dll")]
        internal static extern bool VirtualProtect(nint address, nuint size, uint protect, out uint oldProtect);
    }

    internal unsafe class Hook<TFunction>(TFunction function, nint address) : IHook<TFunction> where TFunction : Delegate
    {
        // Kept here so the delegate the patched code jumps into stays alive.
        private readonly TFunction _function = function;

        public TFunction OriginalFunction { get; private set; }

        public IHook<TFunction> Activate()
        {
            var code = (byte*)address;
            var trampoline = (byte*)ReloadedHooks.VirtualAlloc(0, 16, 0x3000, 0x40); // MEM_COMMIT|MEM_RESERVE, PAGE_EXECUTE_READWRITE
            if (code[0] == 0xE9)
                Jump(trampoline, code + 5 + *(int*)(code + 1));
            else if (*(uint*)code == 0x8B55FF8B && code[4] == 0xEC)
            {
                Buffer.MemoryCopy(code, trampoline, 5, 5);
                Jump(trampoline + 5, code + 5);
            }
            else
                throw new NotSupportedException($"The hook stand-in can't hook the code at 0x{address:X}");
            OriginalFunction = Marshal.GetDelegateForFunctionPointer<TFunction>((nint)trampoline);

            ReloadedHooks.VirtualProtect(address, 5, 0x40, out var oldProtect);
            Jump(code, (byte*)Marshal.GetFunctionPointerForDelegate(_function));
            ReloadedHooks.VirtualProtect(address, 5, oldProtect, out _);
            return this;
        }

        private static void Jump(byte* at, byte* to)
        {
            at[0] = 0xE9;
            *(int*)(at + 1) = (int)(to - at - 5);
        }
    }
}
