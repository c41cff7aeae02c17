namespace IoLink.UI
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using CommonAddin;
    using Contracts.AddInViews;
    using Microsoft.Win32;

    /// <summary>
    /// Interaction logic for IoLinkUI.xaml.
    /// </summary>
    public partial class IoLinkUI : UserControl, Common.IAddin
    {
        public event EventHandler ServerStartRequested;
        public event EventHandler ServerStopRequested;
        public event EventHandler TestEventRequested;

        private int _lastPatternId = 0;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="IoLinkUI"/> class.
        /// </summary>
        public IoLinkUI()
        {
            this.InitializeComponent();
        }

       /// <summary>Gets a value indicating whether this addin runs in the main Avalon space.</summary>
        public bool LoadAddin => true;

        /// <summary>Occurs when addin is initialized.</summary>
        public void Instance_InitializeEvent()
        {
            // Sets the element Name from the class name when the add-in raises InitializeEvent.
            this.Name = nameof(IoLinkUI);
           
        }

        /// <summary> When AddIn is closing.</summary>
        public void Instance_ShutdownEvent()
        {
        }

        /// <summary>
        /// Gets the UserControl.
        /// </summary>
        /// <returns>The User Control.</returns>
        public UserControl GetUserControl()
        {
            return this;
        }

        private void StartServerButton_OnClick(object sender, RoutedEventArgs e)
        {
            this.ServerStartRequested?.Invoke(this, e);
        }

        private void StopServerButton_OnClick(object sender, RoutedEventArgs e)
        {
            this.ServerStopRequested?.Invoke(this, e);
        }

        private void TestChronicleEventButton_OnClick(object sender, RoutedEventArgs e)
        {
            OpenFileDialog fdialog = new OpenFileDialog();
            // Text before the bar is the label shown, and text after it is the match pattern.
            fdialog.Filter = @"*.*|*.*";
            fdialog.Title = @"Select a data file";
            fdialog.ShowDialog();
            string filename = fdialog.FileName;
            // An empty FileName means the dialog was cancelled, so no event is raised.
            if (string.IsNullOrEmpty(filename))
            {
                return;
            }

            // Builds the same args type the host raises for ICP data, so SendAV2Event tags it as
            // ICPDataRecievedEvent.
            var eventArgs = new ICPDataRecievedEventArg();
            eventArgs.FilePathICP = filename;
            // Post-increment: the first test event carries pattern id 0, the next 1, and so on,
            // per control instance.
            eventArgs.PatternId = _lastPatternId++;

            this.TestEventRequested?.Invoke(this, eventArgs);
        }
    }
}
