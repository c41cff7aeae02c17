namespace IoLink.Example
{
    using System;
    using System.Windows;

    /// <summary>
    /// Does the host's part: loads the add-in without AV2 and shows its panel.
    /// </summary>
    public static class Program
    {
        /// <summary>Starts the add-in in its debug mode and runs its panel until the window closes.</summary>
        [STAThread]
        public static void Main()
        {
            var addin = new IoLinkAddin();
            addin.Initialize(null);
            var window = new Window { Title = addin.GetUiNames()[0], Content = addin.GetAddInUis()[0] };
            window.Closed += (sender, args) => addin.Shutdown();
            new Application().Run(window);
        }
    }
}
