// Stand-in for the add-in contract of AV2, the host program that loads IoLink. AV2 is not rebuilt:
// these are only the types and members that IoLink uses, and the host hands in the IHostObject.
namespace Contracts.AddInViews
{
    using System;
    using System.Collections.Generic;
    using System.Windows;

    /// <summary>A notification without arguments.</summary>
    public delegate void Notify();

    /// <summary>An add-in that AV2 loads and shows in its WPF space.</summary>
    public interface IWpfAddIn
    {
        /// <summary>Gets the add-in's user interfaces.</summary>
        /// <returns>The user interfaces.</returns>
        IList<FrameworkElement> GetAddInUis();

        /// <summary>Gets the names of the add-in's user interfaces.</summary>
        /// <returns>The names.</returns>
        IList<string> GetUiNames();

        /// <summary>Called by AV2 after loading the add-in.</summary>
        /// <param name="hostObj">The host object, or null when there is no host.</param>
        void Initialize(IHostObject hostObj);

        /// <summary>Called by AV2 before unloading the add-in.</summary>
        void Shutdown();
    }

    /// <summary>The part of AV2 that an add-in may call.</summary>
    public interface IHostObject
    {
        /// <summary>Occurs when ICP data is received.</summary>
        event EventHandler<ICPDataRecievedEventArg> ICPDataReceivedEvent;

        /// <summary>Occurs when the pattern list changes.</summary>
        event EventHandler<PatternListChangedEventArgs> PatternListChanged;

        /// <summary>Occurs when a laser property changes.</summary>
        event EventHandler<LaserPropertyChangedEventArgs> LaserPropertyChanged;

        /// <summary>Occurs when an experiment is updated.</summary>
        event EventHandler<ExperimentUpdateEventArgs> ExperimentUpdate;

        /// <summary>Occurs on any other host event.</summary>
        event EventHandler<GenericEventArgs> GenericEvent;

        /// <summary>Gets the version of AV2.</summary>
        /// <returns>The version.</returns>
        string GetAv2Version();

        /// <summary>Gets a pattern.</summary>
        /// <param name="id">The pattern id.</param>
        /// <returns>The pattern.</returns>
        object GetPattern(int id);

        /// <summary>Gets the laser warm-up time.</summary>
        /// <returns>The warm-up time.</returns>
        int GetLaserWarmupTime();

        /// <summary>Gets the washout delay.</summary>
        /// <returns>The washout delay.</returns>
        int GetWashoutDelay();

        /// <summary>Gets all ICP data.</summary>
        /// <returns>The ICP data.</returns>
        List<ICPDataRecievedEventArg> GetAllICPData();

        /// <summary>Gets all pattern scans.</summary>
        /// <returns>The pattern scans.</returns>
        object GetAllPatternScans();

        /// <summary>Gets the chronicle status.</summary>
        /// <returns>The chronicle status.</returns>
        object GetChronicleStatus();
    }

    /// <summary>ICP data received by AV2.</summary>
    public class ICPDataRecievedEventArg : EventArgs
    {
        /// <summary>Gets or sets the path of the ICP data file.</summary>
        public string FilePathICP { get; set; }

        /// <summary>Gets or sets the pattern id.</summary>
        public int PatternId { get; set; }

        /// <summary>Gets the data by name.</summary>
        public Dictionary<string, object> DataDictionary { get; } = new Dictionary<string, object>();

        /// <summary>Gets the time data.</summary>
        public List<object> TimeData { get; } = new List<object>();
    }

    /// <summary>The pattern list changed.</summary>
    public class PatternListChangedEventArgs : EventArgs
    {
    }

    /// <summary>A laser property changed.</summary>
    public class LaserPropertyChangedEventArgs : EventArgs
    {
    }

    /// <summary>An experiment was updated.</summary>
    public class ExperimentUpdateEventArgs : EventArgs
    {
    }

    /// <summary>Any other host event.</summary>
    public class GenericEventArgs : EventArgs
    {
    }
}

namespace Common
{
    using System.Windows.Controls;

    /// <summary>An add-in with a user control.</summary>
    public interface IAddin
    {
        /// <summary>Gets a value indicating whether the add-in runs in the main space.</summary>
        bool LoadAddin { get; }

        /// <summary>Gets the user control.</summary>
        /// <returns>The user control.</returns>
        UserControl GetUserControl();
    }
}
