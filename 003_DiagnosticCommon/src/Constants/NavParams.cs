/*
 * Navigation parameter keys as string constants, each built at compile time from a prefix and the
 * member's own name, so Target becomes "NavParams.Target".
 */
namespace Diagnostic.Common.Constants
{
    public static class NavParams
    {
        public const string Target = "NavParams." + nameof(Target);

        public const string WindowState = "NavParams." + nameof(WindowState);

        public const string Host = "NavParams." + nameof(Host);

        public const string Title = "NavParams." + nameof(Title);

        public const string Label = "NavParams." + nameof(Label);

        public const string Message = "NavParams." + nameof(Message);

        public const string Items = "NavParams." + nameof(Items);

        public const string ItemsIndex = "NavParams." + nameof(ItemsIndex);

        public const string Size = "NavParams." + nameof(Size);

        /// <summary>
        /// From here the prefix drops the trailing s, so Param becomes "NavParam.Param"; a lookup
        /// must use the constant, because a key typed with the "NavParams." prefix would not match.
        /// </summary>
        public const string Param = "NavParam." + nameof(Param);
        public const string UserName = "NavParam." + nameof(UserName);
        public const string Password = "NavParam." + nameof(Password);
        public const string Default = "NavParam." + nameof(Default);
        public const string VoltageLabel = "NavParam." + nameof(VoltageLabel);
    }
}
