// Stand-in: working replacement of the maker's MVVM helper library (WpfHelper), called members only.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

namespace WpfHelper
{
    /// <summary>
    /// A collection of view models that follows a collection of models. Changes of the model
    /// collection are applied on the synchronization context the collection was made on, so a
    /// list bound to it is only changed on that (UI) thread.
    /// </summary>
    public class ChainedObservableCollection<TViewModel, TModel> : ObservableCollection<TViewModel>
    {
        private readonly ObservableCollection<TModel> models;
        private readonly Func<TModel, TViewModel> create;
        private readonly Action<TViewModel> removed;
        private readonly SynchronizationContext context;
        private readonly List<TModel> modelsShown = new List<TModel>();

        /// <summary>
        /// Creates a view model for every model now in the collection and for each one added later;
        /// removed is called for every view model whose model leaves the collection.
        /// </summary>
        public ChainedObservableCollection(ObservableCollection<TModel> models, Func<TModel, TViewModel> create, Action<TViewModel> removed)
        {
            this.models = models;
            this.create = create;
            this.removed = removed;
            this.context = SynchronizationContext.Current;
            this.Follow();
            models.CollectionChanged += (sender, e) =>
            {
                if (this.context == null || this.context == SynchronizationContext.Current)
                {
                    this.Follow();
                }
                else
                {
                    this.context.Post(state => this.Follow(), null);
                }
            };
        }

        /// <summary>
        /// Brings this collection in line with the models: each view model is made once per model
        /// and kept as long as its model stays.
        /// </summary>
        private void Follow()
        {
            TModel[] current = this.models.ToArray();
            for (int i = this.Count - 1; i >= 0; i--)
            {
                if (!current.Contains(this.modelsShown[i]))
                {
                    TViewModel viewModel = this[i];
                    this.modelsShown.RemoveAt(i);
                    this.RemoveAt(i);
                    this.removed(viewModel);
                }
            }
            for (int i = 0; i < current.Length; i++)
            {
                if (!this.modelsShown.Contains(current[i]))
                {
                    this.modelsShown.Insert(i, current[i]);
                    this.Insert(i, this.create(current[i]));
                }
            }
        }
    }
}
