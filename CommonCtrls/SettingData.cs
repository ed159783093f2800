namespace Autodesk.Mechatronics.CommonCtrls
{
    /// <summary>
    /// One entry of a filter window: shown (true) or hidden.
    /// </summary>
    internal abstract class SettingData : BindableBase
    {
        private bool _value;

        /// <summary>
        /// Only the filter entry types create this. The initial value is set without going through
        /// the Value setter.
        /// </summary>
        protected SettingData(bool value)
        {
            _value = value;
        }

        public bool Value
        {
            get { return _value; }
            set { SetProperty(ref _value, value, "Value"); }
        }
    }

    /// <summary>
    /// Entry of the component filter: a link state.
    /// </summary>
    internal class CompFilterSettingData : SettingData
    {
        public CompFilterSettingData(CompState state, bool value)
            : base(value)
        {
            State = state;
        }

        public CompState State { get; private set; }

        /// <summary>
        /// Flags enum text, e.g. "LinkedModified". A combined value gives "LocalOnly, PeerOnly".
        /// </summary>
        public override string ToString()
        {
            return State.ToString();
        }
    }

    /// <summary>
    /// Entry of the installation/location filter.
    /// </summary>
    internal class InsLocSettingData : SettingData
    {
        public InsLocSettingData(string installation, string location, bool value)
            : base(value)
        {
            Installation = installation;
            Location = location;
        }

        public string Installation { get; private set; }

        public string Location { get; private set; }

        public override string ToString()
        {
            // e.g. "A1 / B2". A null part concatenates as empty, giving " / B2".
            return Installation + " / " + Location;
        }
    }
}
