// Stand-in for MonoMod (IL editing): the namespace MonoMod.Cil exists because built files have
// `using MonoMod.Cil;` without using any of its types. ILContext (the IL of a method being
// hooked) is its smallest type; nothing in the stand-in edits IL. Not the real library (see README).
namespace MonoMod.Cil
{
    public class ILContext
    {
        ILContext() { }
    }
}
