namespace PRIBELIO.Connections
{
    /// <summary>
    /// A device EPI can use. Objects are compared by reference: there is one object per device.
    /// </summary>
    public abstract class BasicDevice
    {
        private bool available;

        public string FriendlyName { get; protected set; }

        /// <summary>
        /// The device is there to be used; a change calls OnAvailableChanged.
        /// </summary>
        public bool Available
        {
            get { return available; }
            set
            {
                if (available != value)
                {
                    available = value;
                    OnAvailableChanged();
                }
            }
        }

        protected virtual void OnAvailableChanged()
        {
        }
    }
}
