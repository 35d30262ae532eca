using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;

namespace ZalnoMex.Blazor.MVVM
{
    /// <summary>
    /// Classe de base pour les ViewModel de type liste
    /// </summary>
    /// <typeparam name="TModel"></typeparam>
    public abstract class ViewModelListBase<TModel>
        : WithBindingViewModelBase<TModel>, IViewModelList<TModel>
        where TModel : class
    {
        /// <summary>
        /// Maps each item's KeySelector value to its position in _items so SearchItem avoids a
        /// linear scan; every insert or removal must shift these positions to match.
        /// </summary>
        private readonly Dictionary<int, int> _itemKeys = new Dictionary<int, int>();
        private readonly ObservableCollection<TModel> _items = new ObservableCollection<TModel>();
        /// <summary>
        /// Index of the current record, or -1 when none is selected; Model returns default whenever
        /// it falls outside 0..Count-1.
        /// </summary>
        private int _currentModelIndex = -1;

        /// <summary>
        /// Constructeur
        /// </summary>
        protected ViewModelListBase()
        {
            // Re-raises every list change under this view model as sender, so bound views never
            // see the inner collection.
            _items.CollectionChanged += Items_CollectionChanged;
        }

        /// <summary>
        /// Indexeur
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public TModel this[int index]
        {
            get => _items[index];
            set
            {
                // The replaced item's key leaves the map, and the new item's key points at this slot.
                _itemKeys.Remove(KeySelector(_items[index]));
                _items[index] = value;
                _itemKeys[KeySelector(value)] = index;
            }
        }

        /// <summary>
        /// Nombre d'éléments de la liste
        /// </summary>
        public int Count => _items.Count;

        /// <summary>
        /// Gestion de l'affichage de la fiche
        /// </summary>
        public override TModel Model
        {
            // Both bounds are checked because the index can be -1 or beyond Count after removals
            // not yet refreshed.
            get => Count > _currentModelIndex && _currentModelIndex >= 0
                ? this[_currentModelIndex]
                : default;

            [ExcludeFromCodeCoverage]
            protected set => SetModel(value);
        }

        public bool IsReadOnly => false;

        /// <summary>
        /// Evénement de modification de la liste
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Evénement de modification de la fiche
        /// </summary>
        public event Action<object, TModel> ModelChanged;

        /// <summary>
        /// Ajout d'un element à la liste
        /// </summary>
        /// <param name="item"></param>
        public void Add(TModel item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            _items.Add(item);
            // Dictionary.Add throws when two items give the same key, but the item has already
            // been appended to _items by then, so the two stores differ after a duplicate.
            _itemKeys.Add(KeySelector(item), Count - 1);
            // The first added item becomes current automatically; later additions leave the
            // selection unchanged.
            if (_currentModelIndex == -1)
                _currentModelIndex = 0;
        }

        /// <summary>
        /// Ajout de plusieurs éléments à la liste
        /// </summary>
        /// <param name="models"></param>
        public void AddRange(IEnumerable<TModel> models)
        {
            if (models == null)
                throw new ArgumentNullException(nameof(models));

            // An empty sequence returns before any Add, so no events are raised.
            if (!models.Any())
                return;

            foreach (var model in models)
            {
                Add(model);
            }
        }

        /// <summary>
        /// Nettoyage de la liste
        /// </summary>
        public void Clear()
        {
            _items.Clear();
            _itemKeys.Clear();

            // After clearing, the index drops to Count - 1, i.e. -1, and ModelChanged is raised
            // with default.
            RefreshModelIndex();
        }

        /// <summary>
        /// Vérifie si une valeur existe dans la liste
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Contains(TModel item) => _items.Contains(item);

        /// <summary>
        /// Copie la liste dans un tableau
        /// </summary>
        /// <param name="array"></param>
        /// <param name="arrayIndex"></param>
        /// <exception cref="IndexOutOfRangeException"></exception>
        public void CopyTo(TModel[] array, int arrayIndex)
        {
            // Space check, for example an array of length 5 with arrayIndex 3 holds only 2 items,
            // so a list of 3 is rejected before anything is written.
            if (array.Length - arrayIndex < _items.Count)
                throw new IndexOutOfRangeException();

            foreach (var item in _items)
            {
                array[arrayIndex] = item;
                arrayIndex++;
            }
        }

        /// <summary>
        /// Itérateur d'éléments de la liste
        /// </summary>
        /// <returns></returns>
        public IEnumerator<TModel> GetEnumerator() => _items.GetEnumerator();

        /// <summary>
        /// Recherche d'un élément de la liste
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public int IndexOf(TModel item) => _items.IndexOf(item);

        /// <summary>
        /// Insertion d'un élément à une position donnée
        /// </summary>
        /// <param name="index"></param>
        /// <param name="item"></param>
        public void Insert(int index, TModel item)
        {
            _items.Insert(index, item);
            // Positions are shifted before the new key is added, so the new entry is not moved
            // along with the others. Example: inserting at 1 moves keys at 1 and 2 to 2 and 3,
            // then the new key takes 1.
            ShiftPositions(add: true, itemIndex: index);
            _itemKeys.Add(KeySelector(item), index);
        }

        /// <summary>
        /// Suppression d'un élément de la liste
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Remove(TModel item)
        {
            if (_items.Remove(item))
            {
                // The position is looked up by key after the item has left _items; this needs the
                // item's key to be in the map.
                var index = _itemKeys[KeySelector(item)];
                _itemKeys.Remove(KeySelector(item));
                // Keys after the removed position move down one. Example: removing at 2 turns
                // positions 3 and 4 into 2 and 3.
                ShiftPositions(add: false, itemIndex: index);
                RefreshModelIndex();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Suppression d'un élément de la liste à une position donnée
        /// </summary>
        /// <param name="index"></param>
        public void RemoveAt(int index)
        {
            // The key is read before the item leaves _items, because afterwards _items[index] is a
            // different item or out of range.
            _itemKeys.Remove(KeySelector(_items[index]));
            _items.RemoveAt(index);
            ShiftPositions(add: false, itemIndex: index);
            RefreshModelIndex();
        }

        /// <summary>
        /// Suppression des éléments respectant un critère
        /// </summary>
        /// <param name="predicate"></param>
        /// <returns></returns>
        public int RemoveAll(Predicate<TModel> predicate)
        {
            var removeCount = 0;

            // Iterating backwards keeps the indices still to be visited valid while RemoveAt
            // shrinks the list.
            for (int i = _items.Count - 1; i >= 0; i--)
            {
                if (predicate(_items[i]))
                {
                    RemoveAt(i);
                    removeCount++;
                }
            }

            // Each RemoveAt has already refreshed the index, so this raises ModelChanged once more
            // even when nothing was removed.
            RefreshModelIndex();

            return removeCount;
        }

        /// <summary>
        /// Iterateur d'élements de la liste
        /// </summary>
        /// <returns></returns>
        [ExcludeFromCodeCoverage]
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Modification de la fiche courante
        /// </summary>
        /// <param name="model"></param>
        public override void SetModel(TModel model)
        {
            var modelIndex = IndexOf(model);

            // Selecting the current record again raises no ModelChanged; null on an empty list
            // also matches -1 here.
            if (modelIndex == _currentModelIndex)
                return;

            // An unknown non-null model is appended so it can become current; null leaves the
            // index at -1 and clears the selection.
            if (modelIndex == -1 && model != null)
            {
                Add(model);
                modelIndex = IndexOf(model);
            }

            _currentModelIndex = modelIndex;
            ModelChanged?.Invoke(this, model);
        }

        /// <summary>
        /// Vérifie si la fiche en cours est celle fournie
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool IsCurrentModel(TModel model) => ReferenceEquals(Model, model);

        /// <summary>
        /// Recherche d'un élément par sa clé de hachage
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public TModel SearchItem(int key) => _itemKeys.TryGetValue(key, out int index) ? this[index] : default;

        /// <summary>
        /// Le binding avec un model est interdit
        /// </summary>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="modelExpression"></param>
        /// <param name="viewModelExpression"></param>
        /// <param name="persistMode"></param>
        /// <exception cref="InvalidOperationException"></exception>
        public override void BindModel<TValue>(
                System.Linq.Expressions.Expression<Func<TValue>> modelExpression,
        System.Linq.Expressions.Expression<Func<TValue>> viewModelExpression,
        ModelPersistMode persistMode
        )
        {
            throw new InvalidOperationException("Les bindings de model ne sont pas autorisés sur les ViewModel de type liste.");
        }

        /// <summary>
        /// Le binding avec un model est interdit
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="dictionary"></param>
        /// <param name="key"></param>
        /// <param name="rightExpression"></param>
        /// <param name="modelPersistMode"></param>
        /// <exception cref="InvalidOperationException"></exception>
        public override void BindModelDictionary<TKey, TValue>(
            ObservableDictionary<TKey, TValue> dictionary,
            TKey key,
            System.Linq.Expressions.Expression<Func<TValue>> rightExpression,
            ModelPersistMode modelPersistMode
            )
        {
            throw new InvalidOperationException("Les bindings de model ne sont pas autorisés sur les ViewModel de type liste.");
        }

        /// <summary>
        /// Sealed with no body: property updates from bindings never apply at list level.
        /// </summary>
        internal sealed override void InternalSetProperty(string propertyName)
        {
            // Impossible de mettre à jour une propriété au niveau de la liste
        }

        internal sealed override void InternalModifyCollection(
            string propertyName,
            NotifyCollectionChangedEventArgs args
            )
        {
            // Impossible de modifier une collection au niveau de la liste
        }

        // CREATE -----------------------------------------------------------------

        internal override async Task<bool> SetupCreateAsync()
        {
            // IsLoading is cleared whether or not creation succeeded.
            var ok = await CreateManyAsync();
            IsLoading = false;
            return ok;
        }

        /// <summary>
        /// Création de plusieurs fiches et retour d'un résultat
        /// </summary>
        /// <returns></returns>
        public async Task<bool> CreateManyAsync()
        {
            // A refused creation counts as success so the caller does not treat it as an error.
            if (!CanCreate())
                return true;

            IEnumerable<object> result;

            try
            {
                result = await OnCreateManyAsync();
            }
            catch
            {
                await OnCreateError(null);
                return false;
            }

            if (result is IErrorReturn error)
            {
                await OnCreateError(error);
                return false;
            }

            foreach (var item in result)
            {
                // An entry of the wrong type raises the error hook but does not stop the loop; the
                // rest are added and the method still returns true.
                if (!(item is TModel model))
                {
                    await OnCreateError(null);
                }
                else
                {
                    Add(model);
                }
            }

            return true;
        }

        /// <summary>
        /// Création de plusieurs fiches et retour d'un résultat
        /// </summary>
        /// <returns>Liste des fiches créées</returns>
        public virtual Task<IEnumerable<object>> OnCreateManyAsync()
        {
            // The default creates nothing, so CreateManyAsync adds no items.
            return Task.FromResult(Enumerable.Empty<TModel>().Cast<object>());
        }

        /// <summary>
        /// Création d'une fiche comme élément de la liste
        /// </summary>
        /// <returns></returns>
        internal override async Task<bool> InternalCreateAsync()
        {
            if (!CanCreate())
                return true;

            OnCreateStart();

            object result;
            try
            {
                result = await OnCreateAsync();
            }
            catch
            {
                // OnCreateEnd runs before the error hook on every failure path, so start and end
                // calls stay paired.
                OnCreateEnd();
                await OnCreateError(null);
                return false;
            }

            if (result is IErrorReturn error)
            {
                OnCreateEnd();
                await OnCreateError(error);
                return false;
            }

            if (!(result is TModel model))
            {
                OnCreateEnd();
                await OnCreateError(null);
                return false;
            }

            Add(model);
            // The new record becomes current; Add alone selects it only when the list was empty.
            SetModel(model);

            OnCreateEnd();

            return true;
        }

        // SAVE -------------------------------------------------------------------

        /// <summary>
        /// Enregistrement de plusieurs fiches et retour d'un résultat
        /// </summary>
        /// <param name="models"></param>
        /// <returns></returns>
        public virtual async Task<object> OnSaveManyAsync(IEnumerable<object> models)
        {
            return await Task.FromResult(true);
        }

        internal override async Task<bool> InternalSaveAsync()
        {
            // When the list cannot save, the step is treated as successful so a parent save can go
            // on.
            if (!InternalCanSave)
                return true;

            object result;
            try
            {
                // Only the models recorded as clones during the current save are sent; the list's
                // own items are not passed.
                result = await OnSaveManyAsync(SavingState.ModelClones.Select(s => s.ViewModel.Model));

                if (result is IErrorReturn error)
                {
                    await OnSaveError(error);
                    return false;
                }
            }
            catch
            {
                await OnSaveError(null);
                return false;
            }

            return true;
        }

        /// <summary>
        /// A list view model reports no changed properties of its own.
        /// </summary>
        internal override IEnumerable<string> ChangedModelProperties() => Enumerable.Empty<string>();

        // DELETE -----------------------------------------------------------------

        /// <summary>
        /// Suppression de plusieurs fiches et retour d'un résultat
        /// </summary>
        /// <param name="modelSelector">Critère de sélection des fiches à supprimer</param>
        /// <returns></returns>
        public async Task<bool> DeleteManyAsync(Func<TModel, bool> modelSelector)
        {
            OnDeleteStart();
            // The selection is copied into an array before the await, so later list changes do not
            // alter which items are removed.
            var modelsToDelete = this.Where(modelSelector).ToArray();

            try
            {
                var result = await OnDeleteManyAsync(modelsToDelete);

                if (result is IErrorReturn error)
                {
                    OnDeleteEnd();
                    await OnDeleteError(error);
                    return false;
                }
            }
            catch
            {
                OnDeleteEnd();
                await OnDeleteError(null);
                return false;
            }

            // Items leave the local list only after the delete hook succeeded without an error
            // result.
            RemoveAll(r => modelsToDelete.Contains(r));
            OnDeleteEnd();

            return true;
        }

        /// <summary>
        /// Suppression de plusieurs fiches et retour d'un résultat
        /// </summary>
        /// <param name="models"></param>
        /// <returns></returns>
        public virtual async Task<object> OnDeleteManyAsync(IEnumerable<object> models)
        {
            return await Task.FromResult(true);
        }

        private void RefreshModelIndex()
        {
            // Clamps the current index to the last item after removals; an empty list leaves it at
            // -1.
            if (_currentModelIndex >= Count)
                _currentModelIndex = Count - 1;

            ModelChanged?.Invoke(this, Model);
        }

        /// <summary>
        /// Moves the positions held in the key map, and the current record, along with the items.
        /// </summary>
        private void ShiftPositions(bool add, int itemIndex)
        {
            // Iterates over a copy because entries are written while the dictionary is being
            // walked.
            foreach (var k in _itemKeys.ToArray())
            {
                // On insert, the position at the insertion point also moves up; on removal, only
                // positions after the removed one move down.
                if (add && k.Value >= itemIndex)
                    _itemKeys[k.Key] = k.Value + 1;
                else if (!add && k.Value > itemIndex)
                    _itemKeys[k.Key] = k.Value - 1;
            }

            // The current record follows the same rule, so it keeps pointing at the same item.
            if (add && _currentModelIndex >= itemIndex)
                _currentModelIndex++;
            else if (!add && _currentModelIndex > itemIndex)
                _currentModelIndex--;
        }
    }
}
