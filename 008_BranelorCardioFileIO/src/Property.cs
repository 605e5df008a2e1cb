using System;

namespace Branelor.CardioFileIO
{
    /// <summary>
    /// Abstract class as base of all cardio specific property classes.
    /// </summary>
    public abstract class Property<T>
    {
        public delegate void PropertyChangedEventHandler(object sender);


        public abstract void Reset();

        public abstract void DeepCopy(T property, bool notify);
        public abstract T DeepCopy();
        public Enum LastChangedValue { get; protected set; }

        /// <summary>
        /// Get the property version number.
        /// </summary>
        public int Version { get; protected set; }

        /// <summary>
        /// Public property that indicates if global setting properties have to
        /// fired event when a value changes. Default is true. 
        /// It lets you disable event notifications to get multiple internal
        /// changes done, which would normaly fire multiple events.
        /// Set to false and execute all property sets and enable again to get
        /// notification once.
        /// </summary>
        public bool Notify { get; set; }

        /// <summary>
        /// Property class event handler that informs all listening parties
        /// if any of the properties changed.
        /// </summary>
        public event PropertyChangedEventHandler EvtPropertyChanged;

        /// <summary>
        /// Initializes a new instance of the Property class.
        /// </summary>
        public Property()
        {
            this.Version = 1;
            this.Notify = true;
        }

        /// <summary>
        /// Creates the notify event that one of the properties changed.
        /// </summary>
        protected void NotifyParameterChange()
        {
            if (this.EvtPropertyChanged != null && this.Notify)
            {
                EvtPropertyChanged(this);
            }
        }
    }
}
