using SQLite;

namespace PosSmartDevices.Models
{
    /// <summary>
    /// Base for models that report field changes through OnChangeEvent.
    /// </summary>
    public class ModelBase
    {
        /// <summary>
        /// Track field changes
        /// </summary>
        [Ignore]
        public bool TrackChange { get; set; }

        /// <summary>
        /// Every time model class should set this property in constructor to true if it is inherited OnChangeEvent 
        /// </summary>
        protected bool SubScripeToEvents { get; set; }

        protected bool IsInitialStateSaved { get; set; }

        public event OnChangeEventHandler OnChangeEvent;

        /// <summary>
        /// Call this method in set property for the field you want to track the change for it to call the OnChangeEvent 
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        public void NotifyOnChangeEvent(string fieldName, object oldValue, object newValue)
        {
            // Nothing is raised while no handler is attached.
            if (OnChangeEvent != null)
            {
                OnChangeEvent(new OnChangeEventArgument(this, fieldName, oldValue, newValue));
            }
        }
    }

    /// <summary>
    /// One changed property with its new value and a warning text.
    /// </summary>
    public class ModelChanges
    {
        public string ChangedPropertyName { get; set; }
        public string WarnMesg { get; set; }
        public string NewValue { get; set; }
    }

    /// <summary>
    /// Immutable snapshot of one field change, with the model that raised it as Source.
    /// </summary>
    public class OnChangeEventArgument
    {
        public virtual string FieldName { get; private set; }
        public virtual object OldValue { get; private set; }
        public virtual object NewValue { get; private set; }
        public virtual object Source { get; private set; }

        public OnChangeEventArgument(object source, string fieldName, object oldValue, object newValue)
        {
            this.Source = source;
            this.FieldName = fieldName;
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }
    }
}
