/*
 * Wraps a model object in a view model: it creates the model through an overridable async factory,
 * binds model members to view-model members, and can hold change notifications back until save.
 * When a binding uses OnSave, the binding methods add an entry to a pending-change map. Property
 * setters and collection change callbacks from the base class then mark those entries.
 * InternalSaveAsync records a clone of the model, raises the held-back notifications with SaveMode
 * true, and then calls OnSaveAsync. SetupModelBinding runs only after a model has been created and
 * set, because it reads Model's runtime type.
 */
using System.Collections.Specialized;
using System.Linq.Expressions;
using System.Reflection;

namespace ZalnoMex.Blazor.MVVM
{
    public abstract class ViewModelBase<TModel> : WithBindingViewModelBase<TModel>, IViewModel<TModel>, IDisposable where TModel : class
    {
        /// <summary>
        /// Maps each member name bound with OnSave to whether it has changed since the last push.
        /// Names enter only at binding time, starting as false.
        /// </summary>
        private Dictionary<string, bool>? _propertyPendingChanges;
        /// <summary>
        /// For each OnSave collection member, maps an item index to the last action recorded there.
        /// The unset marker means the index counts as unchanged.
        /// </summary>
        private Dictionary<string, Dictionary<int, NotifyCollectionChangedAction>>? _collectionPendingChanges;

        public override TModel Model { get; protected set; }

        /// <summary>
        /// Created lazily, so view models without OnSave bindings allocate nothing. Code that only
        /// reads uses the backing field with null checks, so reading never creates the map.
        /// </summary>
        private Dictionary<string, bool> PropertyPendingChanges => _propertyPendingChanges ??= new();
        private Dictionary<string, Dictionary<int, NotifyCollectionChangedAction>> CollectionPendingChanges => _collectionPendingChanges ??= new();

        public override void SetModel(TModel model) => Model = model;

        /// <summary>
        /// Returns true when CanCreate refuses, so skipping creation counts as success. Every
        /// failure path calls OnCreateEnd before OnCreateError, which keeps start and end paired.
        /// </summary>
        internal override async Task<bool> InternalCreateAsync()
        {
            if (!CanCreate())
                return true;

            OnCreateStart();

            object result;
            try
            {
                // Any exception is swallowed here and reported to OnCreateError with a null error.
                result = await OnCreateAsync();
            }
            catch
            {
                OnCreateEnd();
                await OnCreateError(null);
                return false;
            }

            if (result is IErrorReturn errorReturn)
            {
                OnCreateEnd();
                await OnCreateError(errorReturn);
                return false;
            }

            // A result that is neither an IErrorReturn nor a TModel, including null, is treated as
            // a failure with no error details.
            if (result is not TModel modelCreated)
            {
                OnCreateEnd();
                await OnCreateError(null);
                return false;
            }

            // The model must be set before SetupModelBinding, because the bindings are built
            // against the current Model.
            SetModel(modelCreated);
            SetupModelBinding();
            OnCreateEnd();

            return true;
        }

        /// <summary>
        /// Returns true when InternalCanSave is false, so a skipped save is reported as success.
        /// </summary>
        internal override async Task<bool> InternalSaveAsync()
        {
            if (InternalCanSave)
            {
                // The clone is taken before the pending notifications are raised and before
                // OnSaveAsync runs.
                SavingState.AddClone(this, CloneModel());

                // Pending notifications are raised and the clearing helpers are called before
                // OnSaveAsync, so this happens whether or not the save then succeeds.
                PushPendingProperties();

                try
                {
                    var saveReturned = await OnSaveAsync(this.Model);
                    if (saveReturned is IErrorReturn error)
                    {
                        await OnSaveError(error);
                        return false;
                    }
                }
                catch (Exception)
                {
                    await OnSaveError(null);
                    return false;
                }

                return true;
            }

            return true;
        }

        private TModel CloneModel()
        {
            // Instantiates the model's runtime type with the supplied constructor arguments, then
            // copies every public writable property. Reference-typed values are copied as
            // references, and read-only properties keep what the constructor set.
            var clone = (TModel)Activator.CreateInstance(Model.GetType(), CreateConstructorArgs())!;

            foreach (var pi in clone.GetType().GetProperties().Where(w => w.CanWrite))
            {
                pi.SetValue(clone, pi.GetValue(Model));
            }

            return clone;
        }

        internal sealed override void InternalSetProperty(string propertyName)
        {
            // Only names seeded at binding time get flagged. Any other name is ignored, and so is
            // every name when the map was never created.
            if (_propertyPendingChanges?.ContainsKey(propertyName) ?? false)
                _propertyPendingChanges[propertyName] = true;
         }

        internal sealed override void InternalModifyCollection(string propertyName, NotifyCollectionChangedEventArgs args)
        {
            // In OnSave mode, changes are only recorded per index and are raised at save. In
            // OnChange mode they are raised at once with SaveMode false, but not while loading.
            if (ModelPersistMode == ModelPersistMode.OnSave)
            {
                if (args.Action == NotifyCollectionChangedAction.Add)
                    AddToCollection(propertyName, args.NewStartingIndex, args.NewItems!.Count);
                else if (args.Action == NotifyCollectionChangedAction.Remove)
                    RemoveFromCollection(propertyName, args.OldStartingIndex, args.OldItems!.Count);
                else if (args.Action == NotifyCollectionChangedAction.Reset)
                    ClearCollection(propertyName);
                else if (args.Action == NotifyCollectionChangedAction.Replace)
                    ReplaceInCollection(propertyName, args.NewStartingIndex, args.NewItems!.Count);
                else if (args.Action == NotifyCollectionChangedAction.Move)
                    MoveInCollection(propertyName, args.OldStartingIndex, args.NewStartingIndex, args.NewItems!.Count);
            }
            else if (ModelPersistMode == ModelPersistMode.OnChange && !IsLoading)
                OnCollectionChanged(new ViewModelCollectionChangedEventArgs(propertyName, false));
        }

        /// <summary>
        /// Does nothing for collections not bound with OnSave. Example: Add at index 2 with count 3
        /// marks indices 2, 3 and 4 as Add. While loading, the same indices get the unset marker,
        /// so items filled in during a load do not count as changes.
        /// </summary>
        private void AddToCollection(string propertyName, int startIndex, int count)
        {
            if (_collectionPendingChanges?.TryGetValue(propertyName, out var values) ?? false)
            {
                for (int i = startIndex, end = startIndex + count; i < end; i++)
                {
                    values[i] = IsLoading ? UnsetNotifyCollectionChangedAction() : NotifyCollectionChangedAction.Add;
                }
            }
        }

        /// <summary>
        /// Entries are keyed by index, so a later action at the same index overwrites an earlier
        /// one.
        /// </summary>
        private void RemoveFromCollection(string propertyName, int startIndex, int count)
        {
            if (_collectionPendingChanges?.TryGetValue(propertyName, out var values) ?? false)
            {
                for (int i = startIndex, end = startIndex + count; i < end; i++)
                {
                    values[i] = IsLoading ? UnsetNotifyCollectionChangedAction() : NotifyCollectionChangedAction.Remove;
                }
            }
        }

        private void ClearCollection(string propertyName)
        {
            if (_collectionPendingChanges?.TryGetValue(propertyName, out var values) ?? false)
            {
                // Writes Remove (or the unset marker while loading) to keys 0 through Count-1,
                // where Count is the number of entries already in the map.
                for (int i = 0; i < values.Count; i++)
                {
                    values[i] = IsLoading ? UnsetNotifyCollectionChangedAction() : NotifyCollectionChangedAction.Remove;
                }
            }
        }

        private void ReplaceInCollection(string propertyName, int startIndex, int count)
        {
            if (_collectionPendingChanges?.TryGetValue(propertyName, out var values) ?? false)
            {
                for (int i = startIndex, end = startIndex + count; i < end; i++)
                {
                    values[i] = IsLoading ? UnsetNotifyCollectionChangedAction() : NotifyCollectionChangedAction.Replace;
                }
            }
        }

        /// <summary>
        /// Example: a move from index 0 to index 4 with count 2 copies entry 0 to 4 and entry 1 to
        /// 5, then resets 0 and 1.
        /// </summary>
        private void MoveInCollection(string propertyName, int oldStartIndex, int newStartIndex, int count)
        {
            // Moves only when the source range's last index is tracked, so an untracked range
            // leaves the pending map untouched. Entries are copied to the destination first, then
            // the source slots outside the destination are reset to the unset marker.
            if ((_collectionPendingChanges?.TryGetValue(propertyName, out var values) ?? false) && values.ContainsKey(oldStartIndex + count - 1))
            {
                for (int i = 0; i < count; i++)
                {
                    values[i + newStartIndex] = values[i + oldStartIndex];
                }

                for (int i = oldStartIndex; i < oldStartIndex + count; i++)
                {
                    // Source slots that fall inside the destination range are kept, because the
                    // first loop has just written them.
                    if (i < newStartIndex || i >= newStartIndex + count)
                        values[i] = UnsetNotifyCollectionChangedAction();
                }
            }
        }

        /// <summary>
        /// Raises one SaveMode-true property event for each flagged name, and one collection event
        /// for each collection that has at least one entry other than the unset marker. The
        /// clearing helpers are then called, and the collection helper receives the unset marker.
        /// </summary>
        private void PushPendingProperties()
        {
            if (_propertyPendingChanges?.Any() ?? false)
            {
                foreach (var pendingPropertyChange in _propertyPendingChanges.Where(w => w.Value))
                {
                    OnPropertyChanged(new ViewModelPropertyChangedEventArgs(pendingPropertyChange.Key, true));
                }

                _propertyPendingChanges.ClearPropertiesPendingChanges();
            }
            
            if (_collectionPendingChanges?.Any() ?? false)
            {
                foreach (var item in _collectionPendingChanges)
                {
                    // A collection whose entries are all unset, such as one changed only during
                    // loading, raises nothing.
                    if (item.Value.Values.Any(a => a != UnsetNotifyCollectionChangedAction()))
                        OnCollectionChanged(new ViewModelCollectionChangedEventArgs(item.Key, true));
                }

                _collectionPendingChanges.ClearCollectionsPendingChanges(UnsetNotifyCollectionChangedAction());
            }
        }

        internal override IEnumerable<string> ChangedModelProperties()
        {
            // Returns every name bound with OnSave, whatever its flag, or an empty sequence when
            // no such binding exists.
            return _propertyPendingChanges != null ? _propertyPendingChanges.Keys : Enumerable.Empty<string>();
        }

        /// <summary>
        /// -1 is not a defined NotifyCollectionChangedAction member, so it cannot clash with a real
        /// action. It serves as the "no change" marker.
        /// </summary>
        private static NotifyCollectionChangedAction UnsetNotifyCollectionChangedAction() => (NotifyCollectionChangedAction)(-1);

        /// <summary>
        /// Goes through the overload that throws when Model is still null.
        /// </summary>
        public override void BindModel<TValue>(Expression<Func<TValue>> modelExpression, Expression<Func<TValue>> viewModelExpression, ModelPersistMode persistMode)
        {
            AddBinding(modelExpression, viewModelExpression, persistMode);
        }

        /// <summary>
        /// Used by SetupModelBinding for expressions built by the binding store.
        /// </summary>
        private void BindModel(ModelBindingExpression modelExpression, ModelBindingExpression viewModelExpression, ModelPersistMode persistMode)
        {
            AddBinding(modelExpression, viewModelExpression, persistMode);
        }

        public override void BindModelDictionary<TKey, TValue>(ObservableDictionary<TKey, TValue> dictionary,
            TKey key, Expression<Func<TValue>> rightExpression, ModelPersistMode modelPersistMode)
        {
            AddBinding(dictionary, key, this, rightExpression, modelPersistMode);
        }

        /// <summary>
        /// Validates both expressions, builds the binding, and adds the target name to the property
        /// map. The name is added only if absent, so binding again does not clear a true flag.
        /// </summary>
        private void AddBinding<TValue>(Expression<Func<TValue>> modelExpression, Expression<Func<TValue>> viewModelExpression, ModelPersistMode persistMode)
        {
            if (Model == null)
                throw new ArgumentNullException(nameof(Model));

            CheckModelExpression(modelExpression);
            CheckPropertyExpression(true, viewModelExpression, ViewModelBindingWay.TwoWay);

            var modelBinding = new ModelBinding<TModel, TValue>(Model, this, modelExpression, viewModelExpression, persistMode);

            if (persistMode == ModelPersistMode.OnSave)
            {
                if (!PropertyPendingChanges.ContainsKey(modelBinding.RightMemberName))
                    PropertyPendingChanges[modelBinding.RightMemberName] = false;
            }

            FinalizeBinding<TModel>(modelBinding, null);
        }

        /// <summary>
        /// Unlike the lambda overload, this one does not check Model for null. A Property
        /// expression seeds the property map and a Collection expression seeds an empty index map.
        /// </summary>
        private void AddBinding(ModelBindingExpression modelExpression, ModelBindingExpression viewModelExpression, ModelPersistMode persistMode)
        {
            var modelBinding = new ModelBinding<TModel>(Model, this, modelExpression, viewModelExpression, persistMode);

            if (persistMode == ModelPersistMode.OnSave)
            {
                if (modelExpression.Type is ModelBindingExpressionType.Property && !PropertyPendingChanges.ContainsKey(modelBinding.RightMemberName))
                {
                    PropertyPendingChanges[modelBinding.RightMemberName] = false;
                }
                else if (modelExpression.Type is ModelBindingExpressionType.Collection && !CollectionPendingChanges.ContainsKey(modelBinding.RightMemberName))
                {
                    CollectionPendingChanges[modelBinding.RightMemberName] = new Dictionary<int, NotifyCollectionChangedAction>();
                }
            }

            if (modelExpression.Type is ModelBindingExpressionType.Collection)
            {
                // Reads the view-model collection instance and maps it to the bound member name.
                // If the same instance is bound again, the first name is kept.
                var collection = viewModelExpression.GetDelegate(this);
                // Thrown when the view-model collection is still null at binding time.
                if (collection is null)
                    throw new NullReferenceException($"La collection {viewModelExpression.PropertyName} de la ViewModel est null");

                if (!CollectionPropertyNames.ContainsKey(collection))
                    CollectionPropertyNames.Add(collection, modelBinding.RightMemberName);
            }

            FinalizeBinding<TModel>(modelBinding, null);
        }

        /// <summary>
        /// The dictionary and the key must not be null. The right-hand expression is checked like a
        /// model expression, and the binding is always two-way.
        /// </summary>
        private void AddBinding<TKey, TValue, TRightModel>(ObservableDictionary<TKey, TValue> dictionary, TKey key, IViewModel<TRightModel> rightViewModel,
            Expression<Func<TValue>> rightExpression, ModelPersistMode persistMode)
        {
            if (dictionary == null)
                throw new ArgumentNullException(nameof(dictionary));

            if (key == null)
                throw new ArgumentNullException(nameof(key));

            CheckModelExpression(rightExpression);

            var dictionaryBinding = new DictionaryBinding<TKey, TValue, TModel>(dictionary, key, this, rightExpression, ViewModelBindingWay.TwoWay, persistMode);
            
            if (persistMode == ModelPersistMode.OnSave)
            {
                if (!PropertyPendingChanges.ContainsKey(dictionaryBinding.RightMemberName))
                    PropertyPendingChanges[dictionaryBinding.RightMemberName] = false;
            }

            FinalizeBinding(dictionaryBinding, dictionary, rightViewModel);
        }

        private void SetupModelBinding()
        {
            // Looks up registrations by the model's runtime type and this view model's type. A
            // null store means nothing is registered and no binding is made.
            var modelBindingStore = ModelBindingStore.RegisterBinding(Model.GetType(), GetType());
            if (modelBindingStore is null)
                return;

            foreach (var item in modelBindingStore)
            {
                var modelBindingExpression = modelBindingStore.CreateModelExpression(item.Key, Model);
                var viewModelBindingExpression = modelBindingStore.CreateViewModelExpression(item.Key, this);

                // Every entry is bound with this view model's ModelPersistMode.
                BindModel(modelBindingExpression, viewModelBindingExpression, ModelPersistMode);
            }
        }
    }

    /// <summary>
    /// Carries the collection member name. SaveMode is true when the event is raised during the
    /// push at save, and false when it is raised at once in OnChange mode.
    /// </summary>
    public sealed class ViewModelCollectionChangedEventArgs : EventArgs
    {
        internal ViewModelCollectionChangedEventArgs(string propertyName, bool saveMode)
        {
            PropertyName = propertyName;
            SaveMode = saveMode;
        }

        public string PropertyName { get; }

        public bool SaveMode { get; }
    }
}
