using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace ZalnoMex.Blazor.MVVM
{
    /// <summary>
    /// Arguments pour l'événement de modification d'une propriété d'un ViewModel
    /// </summary>
    public sealed class ViewModelPropertyChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="saveMode"></param>
        public ViewModelPropertyChangedEventArgs(string propertyName, bool saveMode = false)
        {
            PropertyName = propertyName;
            SaveMode = saveMode;
        }

        /// <summary>
        /// Propriété concernée
        /// </summary>
        public string PropertyName { get; }

        /// <summary>
        /// Mode d'enregistrement du model actif
        /// </summary>
        public bool SaveMode { get; }
    }

    /// <summary>
    /// Etat de l'enregistrement d'un ViewModel
    /// </summary>
    public sealed class ViewModelSavingState
    {
        private readonly object _syncRoot = new object();
        /// <summary>
        /// Level of the view model that opened the save, or -1 when no save is running; IsSaving
        /// depends only on this value.
        /// </summary>
        private int _initiatorViewModelLevel = -1;

        internal event EventHandler<bool> SaveModeChanged;

        internal List<(IViewModel<object> ViewModel, object ModelClone)> ModelClones { get; } = new();

        /// <summary>
        /// Enregistrement en cours
        /// </summary>
        public bool IsSaving => _initiatorViewModelLevel != -1;

        internal bool RollbackOnSaveError { get; private set; }

        internal void AddClone(IViewModel<object> viewModel, object modelClone)
        {
            // Clones are kept only while a save is running; otherwise they are discarded.
            if (!IsSaving)
                return;

            ModelClones.Add((viewModel, modelClone));
        }

        internal void SaveStart<TModel>(WithBindingViewModelBase<TModel> viewModel, bool rollbackOnSaveError)
    where TModel : class
        {
            // Mise à jour du flag CanSave du ViewModel : un view model qui rejoint une sauvegarde
            // ouverte au-dessus de lui y prend part, celui qui l'ouvre est jugé par CanSave().
            viewModel.InternalCanSave = IsSaving ? viewModel.Level > _initiatorViewModelLevel : viewModel.CanSave();

            if (!IsSaving)
            {
                // Double-checked under the lock so only the first caller becomes the initiator and
                // the event fires once.
                lock (_syncRoot)
                {
                    if (!IsSaving)
                    {
                        _initiatorViewModelLevel = viewModel.Level;
                        // The rollback choice of the first caller is kept for the whole save;
                        // later callers cannot change it.
                        RollbackOnSaveError = rollbackOnSaveError;

                        SaveModeChanged?.Invoke(this, IsSaving);
                    }
                }
            }
        }

        internal void SaveEnd<TModel>(WithBindingViewModelBase<TModel> viewModel)
            where TModel : class
        {
            // Every participant loses its save permission, even when it did not open the save.
            viewModel.InternalCanSave = false;

            // Only the view model whose level opened the save can close it; calls from other
            // levels return early.
            if (!IsSaving || _initiatorViewModelLevel != viewModel.Level)
                return;

            lock (_syncRoot)
            {
                if (!IsSaving || _initiatorViewModelLevel != viewModel.Level)
                    return;

                _initiatorViewModelLevel = -1;
                // Clones are dropped when the save ends, so the next save starts with an empty
                // list.
                ModelClones.Clear();

                SaveModeChanged?.Invoke(this, IsSaving);
            }
        }
    }
}
