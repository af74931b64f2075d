using System;
using Xamarin.Forms;

namespace Evvoto.Mobile.Core.XamarinForms.Behaviors
{
    /// <summary>
    /// Moves the focus to TargetElement when the user completes the entry (its return key).
    /// </summary>
    public class SetFocusOnNextBehavior : Behavior<Entry>
    {
        public VisualElement TargetElement { get; set; }

        protected override void OnAttachedTo(Entry entry)
        {
            base.OnAttachedTo(entry);
            entry.Completed += OnCompleted;
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.Completed -= OnCompleted;
            base.OnDetachingFrom(entry);
        }

        private void OnCompleted(object sender, EventArgs e) => TargetElement?.Focus();
    }
}
