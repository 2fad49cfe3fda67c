// Stand-in: working replacement of the maker's MVVM helper library (WpfHelper), called members only.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace WpfHelper
{
    /// <summary>
    /// Base class of the models and view models: raises PropertyChanged and forwards changes of
    /// other objects' properties under its own names.
    /// </summary>
    public class ObservableObject : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised for every changed property, on the thread that made the change.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Creates an object that raises its changes on the calling thread.
        /// </summary>
        public ObservableObject() : this(false)
        {
        }

        /// <summary>
        /// Creates an object that raises its changes on the calling thread; every caller passes
        /// false, the only mode this replacement offers.
        /// </summary>
        public ObservableObject(bool unused)
        {
        }

        /// <summary>
        /// Raises PropertyChanged for the given name, by default the calling member's.
        /// </summary>
        public void RaisePropertyChangedEvent([CallerMemberName] string name = null, object unused = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Raises ownName here whenever source raises sourceName.
        /// </summary>
        public void AddChainedProperty(INotifyPropertyChanged source, string sourceName, string ownName = null)
        {
            string raisedName = ownName ?? sourceName;
            this.AddChainedAction(source, sourceName, () => this.RaisePropertyChangedEvent(raisedName));
        }

        /// <summary>
        /// Runs action whenever source raises sourceName.
        /// </summary>
        public void AddChainedAction(INotifyPropertyChanged source, string sourceName, Action action)
        {
            source.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == sourceName)
                {
                    action();
                }
            };
        }
    }
}
