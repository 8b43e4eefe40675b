/*
 * Maps readable names to one-character strings from the Unicode private-use range, which show as
 * icons only in a label that uses the matching icon font. Connect and Success are aliases, so they
 * draw the same glyphs as MultipleUsers and Check.
 */
namespace RensaNor.App.Fonts
{
    static class LANNETRAIconFontCodes
    {
        /// <summary>
        /// The values are not in code-point order, and each must match a glyph position in the
        /// font. Renaming a constant leaves the icon as it is, but editing a value changes which
        /// icon is shown.
        /// </summary>
        public const string Question = "\ue802";
        public const string Up = "\ue800";
        public const string Down = "\ue801";
        public const string ArrowRight = "\ue803";
        public const string Info = "\ue804";
        public const string Incomming = "\ue81e";
        public const string Key = "\ue80f";
        public const string Opened = "\ue807";
        public const string Unread = "\ue808";
        public const string Plus = "\ue809";
        public const string Profile = "\ue80a";
        public const string Times = "\ue80b";
        public const string ArrowLeft = "\ue80c";
        public const string Outgoing = "\ue80d";
        public const string MultipleUsers = "\ue810";
        public const string Katalog = "\ue81a";
        public const string Cog = "\ue812";
        public const string Id = "\ue819";
        public const string ChevronRight = "\ue814";
        public const string Clock = "\ue815";
        public const string Share = "\ue816";
        public const string ChevronLeft = "\ue817";
        public const string Check = "\ue818";
        /// <summary>
        /// Because these are consts, the aliases are resolved at compile time to the same strings
        /// as their targets.
        /// </summary>
        public const string Connect = MultipleUsers;
        public const string Success = Check;
    }
}
