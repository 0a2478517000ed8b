namespace EvleVik.Helpers.NuGet
{
    /// <summary>
    /// Member names raised in PropertyChanged by other members, as constants so they can be used
    /// as case labels.
    /// </summary>
    public static class MemberNames
    {
        public const string HelpText = nameof(HelpText);
        public const string IsNotBusy = nameof(IsNotBusy);
        public const string Identifier = nameof(Identifier);
        public const string DeviceDto = nameof(DeviceDto);
    }
}
