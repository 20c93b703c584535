namespace CyriMex.Runtime.Modules.TSO.VARFLAGFRESTRICTEDCMSSECTIONIDCOUNTERSETSECTION
{
    using unsafe InstanceStep = delegate*<ref int, ref int, ref int, ref object, ref RegisteredChannelListIsHighSurrogate, RegisteredChannelListIsHighSurrogate>;

    internal sealed unsafe partial class RegisteredChannelListIsHighSurrogate
    {
        static void WellKnownSidTypeGetChannelKeyword()
        {
            IsTypeVisibleFromComIsDefaultAppDomain = new nint[]
            {
                (nint)(InstanceStep)(&IStructuralComparableGetAwaiter),
                (nint)(InstanceStep)(&SerializationFormattergetDaylightTransitionStart)
            };
        }
    }
}
