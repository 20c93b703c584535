/*
 * The settings class has a table of two entries of one signature: ReturnInstance at index 0 and
 * CreateAndSaveInstance at index 1. Callers can therefore cast either index the same way.
 */
namespace CyriMex.Runtime.Modules.TSO
{
    using unsafe InstanceStep = delegate*<ref int, ref int, ref int, ref object, ref CyriMexSettings, CyriMexSettings>;

    internal sealed unsafe partial class CyriMexSettings
    {
        static void InitializeStateTable()
        {
            StateTable = new nint[]
            {
                (nint)(InstanceStep)(&ReturnInstance),
                (nint)(InstanceStep)(&CreateAndSaveInstance)
            };
        }
    }
}
