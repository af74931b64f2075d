/*
 * Declares a PreserveAttribute usable on most kinds of members. Xamarin's linker honours an
 * attribute of this name and keeps the marked code from being stripped.
 */
namespace Evvoto.Mobile.Core.XamarinForms.RefitInternalGenerated {
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.AttributeUsageAttribute(global::System.AttributeTargets.Class | global::System.AttributeTargets.Constructor | global::System.AttributeTargets.Delegate | global::System.AttributeTargets.Enum | global::System.AttributeTargets.Event | global::System.AttributeTargets.Field | global::System.AttributeTargets.Interface | global::System.AttributeTargets.Method | global::System.AttributeTargets.Property | global::System.AttributeTargets.Struct)]
    sealed class PreserveAttribute : global::System.Attribute {
        /// <summary>
        /// Read by the linker: AllMembers keeps every member of a marked type, and Conditional
        /// keeps the item only when its declaring type is kept.
        /// </summary>
        public bool AllMembers;
        public bool Conditional;
    }
}
