namespace PosSmartDevices.Common
{
    using System;
    using System.Runtime.CompilerServices;
    using System.ComponentModel;

    /// <summary>
    /// Implementation of <see cref="INotifyPropertyChanged"/> to simplify models.
    /// </summary>
    public class BindableBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Multicast event for property change notifications.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// Checks if a property already matches a desired value.  Sets the property and
        /// notifies listeners only when necessary.
        /// </summary>
        /// <typeparam name="T">Type of the property.</typeparam>
        /// <param name="member">Reference to a property with both getter and setter.</param>
        /// <param name="val">Desired value for the property.</param>
        /// <param name="propertyName">Name of the property used to notify listeners.  When
        /// used in a property, this value is supplied by the compiler.</param>
        protected virtual void SetProperty<T>(ref T member, T val, bool raisePropertyChangedAlways = false,[CallerMemberName] string propertyName = null)
        {
            // Equal values raise no event unless the caller sets raisePropertyChangedAlways.
            // Equality is tested with object.Equals, so null against null counts as equal.
            if (!raisePropertyChangedAlways && object.Equals(member, val)) return;

            member = val;
            // PropertyChanged starts with an empty delegate, so it is never null and needs no null
            // check.
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Notifies listeners that a property value has changed.
        /// </summary>
        /// <param name="propertyName">Name of the property used to notify listeners.</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
