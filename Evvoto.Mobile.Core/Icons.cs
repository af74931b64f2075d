/*
 * Gathers the file names of the embedded icons as constants, so controls and callers refer to an
 * icon by name instead of repeating the string.
 */
namespace Evvoto.Mobile.Core
{
    /// <summary>
    /// Names of the icons embedded in Evvoto.Mobile.Core.XamarinForms under its Resources folder.
    /// </summary>
    public static class Icons
    {
        public const string CloseSquared = "CloseSquared.png";
        public const string Tick = "Tick.png";
        public const string Bin = "Bin.png";
        /// <summary>
        /// A picture name like the others, not an absent value.
        /// </summary>
        public const string Empty = "Empty.png";
        public const string CheckBoxEmpty = "CheckBoxEmpty.png";
        public const string CheckBoxMarked = "CheckBoxMarked.png";
        public const string Heart = "Heart.png";
        public const string HeartFilled = "HeartFilled.png";
        public const string ArrowRounded = "ArrowRounded.png";
        public const string PushPinFilled = "PushPinFilled.png";
    }
}
