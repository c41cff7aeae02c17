namespace IoLink
{
    using ViewModels;

    /// <summary>
    /// The state of the add-in, shown by its panel.
    /// </summary>
    public class State : ViewModelBase
    {
        private string _status;

        /// <summary>Gets or sets the address the server listens on.</summary>
        public string ServerUrl { get; set; }

        /// <summary>Gets or sets a value indicating whether the server starts with the add-in.</summary>
        public bool AutoStart { get; set; }

        /// <summary>Gets or sets the version of the add-in.</summary>
        public string Version { get; set; }

        /// <summary>Gets or sets a value indicating whether the server is running.</summary>
        public bool ServerIsActive { get; set; }

        /// <summary>Gets or sets the status of the server.</summary>
        public string Status
        {
            get
            {
                return this._status;
            }

            set
            {
                this._status = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>Gets the number of connected clients.</summary>
        public int ConnectionCount => IoLinkAddin.AV2Hub.ConnectedUser.Ids.Count;
    }
}
