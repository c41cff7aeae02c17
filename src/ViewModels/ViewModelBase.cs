namespace IoLink.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using Annotations;

    /// <summary>
    /// ViewModelBase class.
    /// </summary>
    [Serializable]
    public class ViewModelBase : INotifyPropertyChanged
    {
        /// <summary>
        ///     Occurs when a property value changes.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///     Called when [property changed].
        /// </summary>
        /// <param name="propertyName">
        ///     Name of the property (defaults to calling
        ///     properties name).
        /// </param>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // propertyName is filled in by the compiler with the calling member's name when
            // omitted.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Notifies view of a property value change.</summary>
        /// <param name="name">Name of the property.</param>
        public void NotifyPropertyChanged(string name)
        {
            // For raising a change on a property from outside its setter, such as a computed
            // count, where CallerMemberName would give the wrong name.
            PropertyChanged?.Invoke(
                this,
                new PropertyChangedEventArgs(name));
        }
    }
}
