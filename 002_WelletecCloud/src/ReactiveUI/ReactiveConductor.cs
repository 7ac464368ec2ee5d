/*
 * A Caliburn.Micro conductor that hosts one ReactiveScreen at a time and exposes a busy state
 * (flag, text and opacity) for its view to bind to. Child screens drive that state:
 * ReactiveScreen.ShowGlobalSpinner writes IsBusy, IsBusyText and IsOpaque on its parent. Each
 * activation of the conductor resets the busy state. Closing the conductor is routed through its
 * current child, which may hide the window instead of letting it close.
 */
using Caliburn.Micro;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Welletec.Cloud.SharedModel.ViewModels;
using System.Windows.Threading;
using System.Reactive.Linq;
using Welletec.Cloud.UI.Common;
using System.Windows.Controls.Primitives;
using Welletec.Cloud.SharedModel;
using System.Windows.Media.Effects;
using Welletec.Cloud.Abstractions;
using ByteSizeLib;
using Welletec.Cloud.UI.Common.Controls;
using Newtonsoft.Json;
using Welletec.Cloud.Core;

namespace ReactiveUI
{
    public class ReactiveConductor : Conductor<ReactiveScreen>
    {

        #region Fields
        #endregion

        #region Properties

        /// <summary>
        /// Raises a change notification on every set, even when the value is unchanged, so bindings
        /// always refresh.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                NotifyOfPropertyChange(nameof(IsBusy));
            }
        }

        public string IsBusyText
        {
            get => _isBusyText;
            set
            {
                _isBusyText = value;
                NotifyOfPropertyChange(nameof(IsBusyText));
            }
        }

        /// <summary>
        /// Virtual so a subclass can react when a child screen asks for an opaque or see-through
        /// busy overlay.
        /// </summary>
        public virtual bool IsOpaque
        {
            get => _isOpaque;
            set
            {
                _isOpaque = value;
                NotifyOfPropertyChange(nameof(IsOpaque));
            }
        }

        private bool _isBusy;
        private string _isBusyText;
        private bool _isOpaque;

        #endregion

        #region Events
        #endregion

        #region Overrides

        /// <summary>
        /// After the base activation, DisplayScreen lets a subclass present the item. This method
        /// completes once the base activation and DisplayScreen have finished.
        /// </summary>
        public override async Task ActivateItemAsync(ReactiveScreen item, CancellationToken cancellationToken = default)
        {
            await base.ActivateItemAsync(item, cancellationToken);
            DisplayScreen(item);
        }

        /// <summary>
        /// Clears any busy overlay left over from an earlier session, so a re-activated conductor
        /// starts out idle.
        /// </summary>
        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            base.OnActivateAsync(cancellationToken);
            IsBusy = false;
            IsBusyText = string.Empty;
            IsOpaque = false;
            return Task.CompletedTask;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Empty hook that ActivateItemAsync calls after the base activation; override it to place
        /// the activated screen in the view.
        /// </summary>
        public virtual void DisplayScreen(ReactiveScreen item)
        {

        }
        public virtual void NotifyPropertyChange(string propertyName)
        {
            NotifyOfPropertyChange(propertyName);
        }

        /// <summary>
        /// Assigns and notifies with no equality check, then returns the new value so the call can
        /// be chained; propertyName defaults to the calling member.
        /// </summary>
        public virtual TRet NotifyPropertyChange<TRet>(ref TRet backingField, TRet newValue, [CallerMemberName] string propertyName = null)
        {
            backingField = newValue;
            NotifyOfPropertyChange(propertyName);
            return newValue;
        }

        /// <summary>
        /// Only the first child is checked. A child with CanHide is hidden and false is returned,
        /// so the window stays open but hidden. Otherwise the child is closed and true is returned.
        /// With no child, the result is true.
        /// </summary>
        public override async Task<bool> CanCloseAsync(CancellationToken cancellationToken = default)
        { 
            bool close = true;
            ReactiveScreen reactiveScreen = GetChildren().FirstOrDefault();
            if (reactiveScreen != null)
            {
                if (reactiveScreen.CanHide)
                {
                    reactiveScreen.TryHide();
                    close = false;
                }
                else
                {
                    // ReactiveScreen.TryCloseAsync calls back into this conductor's CloseItemAsync
                    // before it closes the child's views.
                    await reactiveScreen.TryCloseAsync();
                }
            }

            return await Task.FromResult(close);
            
        }
        #endregion

        #region Handlers

        #endregion

        #region Jobs

        #endregion

        #region Private Methods

        #endregion
    }
}
